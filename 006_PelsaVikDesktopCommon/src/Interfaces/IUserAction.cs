/*
 * Contract for an action that raises a start event and is ended by an explicit Finish call.
 */
using System;

namespace PelsaVik.Desktop.Common.Interfaces
{
    public interface IUserAction
    {
        event EventHandler ActionStarted;

        void Finish();
    }
}
