using System;
using Nimbus.MessageContracts;

namespace MELSALIO.Nimbus.Contrib.MessageContracts
{
    /// <summary>
    /// A message that, once its deliveries run out, has UnhandledExceptionInterceptor publish the
    /// event made here (none when it returns null).
    /// </summary>
    public interface ISupportsFailurePublication
    {
        IBusEvent CreateFailureEvent(Exception exception);
    }
}
