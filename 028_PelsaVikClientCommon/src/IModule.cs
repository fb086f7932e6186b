namespace PelsaVik.Client.Common
{
    /// <summary>
    /// A part of the application that the module manager sets up, initializes and tears down.
    /// </summary>
    public interface IModule
    {
        void Setup();

        void Initialize();

        void TearDown();
    }
}
