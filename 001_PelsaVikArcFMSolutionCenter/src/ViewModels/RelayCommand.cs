using PelsaVik.WindowsPresentation.Data;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    /// <summary>
    /// A command that is always enabled and runs the given action with its parameter.
    /// </summary>
    public class RelayCommand : DelegateCommand<object>
    {
        public RelayCommand(Action<object> execute) : base(execute)
        {
        }
    }
}
