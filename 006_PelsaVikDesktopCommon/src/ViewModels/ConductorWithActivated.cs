using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.ViewModels
{
    // Hack to make sure it's activated properly. Bug in caliburn means we can't in the view directly
    // until all is loaded
    public abstract class ConductorWithActivated<T> : Conductor<T>.Collection.OneActive where T : class
    {
        /// <summary>
        /// Subclasses override OnActivated rather than subscribing to Activated themselves. It runs
        /// each time the Activated event fires, not just the first time.
        /// </summary>
        protected ConductorWithActivated()
        {
            Activated += HasActivated_Activated;
        }

        Task HasActivated_Activated(object sender, ActivationEventArgs e)
        {
            OnActivated();
            return Task.CompletedTask;
        }

        protected virtual void OnActivated()
        {
        }
    }
}
