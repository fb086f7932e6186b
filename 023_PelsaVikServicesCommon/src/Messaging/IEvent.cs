namespace PelsaVik.Services.Common.Messaging
{
    /// <summary>
    /// A message that tells what has happened.
    /// </summary>
    public interface IEvent : IMessage
    {
    }
}
