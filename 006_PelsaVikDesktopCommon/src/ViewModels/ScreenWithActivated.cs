using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.ViewModels
{
    // Hack to make sure it's activated properly. Bug in caliburn means we can't in the view directly
    // until all is loaded
    public abstract class ScreenWithActivated : Screen
    {
        /// <summary>
        /// Same pattern as ConductorWithActivated. Override OnActivated; it runs on every Activated
        /// event.
        /// </summary>
        protected ScreenWithActivated()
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
