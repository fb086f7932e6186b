/*
 * Raises ApplicationIsReady with this instance as sender when OnApplicationReady is called, and
 * does nothing if no handler is attached.
 */
using System;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    public class ApplicationReady : IApplicationReady
    {
        public event EventHandler<EventArgs> ApplicationIsReady;
        public void OnApplicationReady() => ApplicationIsReady?.Invoke(this, new EventArgs());
    }
}
