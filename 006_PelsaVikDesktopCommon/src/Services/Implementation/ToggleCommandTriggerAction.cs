/*
 * Lets a XAML behaviors trigger toggle an IToggleCommand, passing the trigger's parameter, but
 * only when both CanExecute and CanToggle return true for that parameter.
 */
using PelsaVik.Desktop.Common.Interfaces;
using Microsoft.Xaml.Behaviors;
using System.Windows;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    internal class ToggleCommandTriggerAction : TriggerAction<FrameworkElement>
    {
        private readonly IToggleCommand _command;

        public ToggleCommandTriggerAction(IToggleCommand command)
        {
            _command = command;
        }

        protected override void Invoke(object parameter)
        {
            if (_command.CanExecute(parameter) && _command.CanToggle(parameter))
            {
                _command.Toggle(parameter);
            }
        }
    }
}
