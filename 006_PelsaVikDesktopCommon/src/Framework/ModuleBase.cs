using PelsaVik.Client.Common;

namespace PelsaVik.Desktop.Common.Framework
{
    /// <summary>
    /// A module whose Setup, Initialize and TearDown do nothing unless overridden.
    /// </summary>
    public abstract class ModuleBase : IModule
    {
        public virtual void Setup()
        {
        }

        public virtual void Initialize()
        {
        }

        public virtual void TearDown()
        {
        }
    }
}
