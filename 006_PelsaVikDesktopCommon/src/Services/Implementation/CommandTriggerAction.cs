/*
 * Lets a XAML behaviors trigger run an ICommand, passing the trigger's parameter, but only when
 * the command's CanExecute returns true for that parameter.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    internal class CommandTriggerAction : TriggerAction<FrameworkElement>
    {
        private readonly ICommand _command;

        public CommandTriggerAction(ICommand command)
        {
            _command = command;
        }

        protected override void Invoke(object parameter)
        {
            if (_command.CanExecute(parameter))
            {
                _command.Execute(parameter);
            }
        }
    }
}
