/*
 * Attaches keyboard shortcuts to views as behavior triggers, each pairing an InputBinding for the
 * gesture with an action that runs the supplied command. Global shortcuts belong on the shell
 * view. Until OnShellLoaded supplies that view they are buffered in _shellViewTriggers, and later
 * calls go straight to the shell. Shortcuts are matched by the gesture's display string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using PelsaVik.Desktop.Common.Framework;
using PelsaVik.Desktop.Common.Input;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    /// <summary>
    /// A base class for injecting key bindings into specified views without
    /// direct coupling of the underlying ui-bound command references.
    /// </summary>
    public abstract class InputManagerBase : ModuleBase, IInputManager, IShellStateModule
    {
        private DependencyObject _shellView;
        /// <summary>
        /// Holds global triggers registered before the shell view is known; emptied once they move
        /// to the shell.
        /// </summary>
        private readonly List<InputBindingTrigger> _shellViewTriggers = new List<InputBindingTrigger>();

        public void SetShortcut(DependencyObject view, InputGesture gesture, ICommand command)
        {
            // Removing first means repeated calls for one gesture on a view replace the shortcut
            // instead of stacking triggers.
            RemoveShortcut(view, gesture);

            var trigger = CreateTrigger(gesture, command);

            Interaction.GetTriggers(view).Add(trigger);
        }

        public void RemoveShortcut(DependencyObject view, InputGesture gesture)
        {
            var triggers = Interaction.GetTriggers(view);
            // Matching on display text treats two distinct gesture objects that both render as,
            // say, Ctrl+S as one shortcut; only the first match is removed.
            var match = triggers.OfType<InputBindingTrigger>().FirstOrDefault(t => t.InputBinding.Gesture.ToDisplayString() == gesture.ToDisplayString());
            if (match != null)
            {
                match.Actions.Clear();
                triggers.Remove(match);
            }
        }

        public void RemoveGlobalShortcut(InputGesture gesture)
        {
            if (_shellView != null)
            {
                RemoveShortcut(_shellView, gesture);
            }
            else
            {
                var viewTriggerToRemove = _shellViewTriggers.FirstOrDefault(t => t.InputBinding.Gesture.ToDisplayString() == gesture.ToDisplayString());
                if (viewTriggerToRemove != null)
                {
                    _shellViewTriggers.Remove(viewTriggerToRemove);
                }
            }
        }

        public void SetGlobalShortcut(InputGesture gesture, ICommand command)
        {
            if (_shellView != null)
            {
                SetShortcut(_shellView, gesture, command);
            }
            else
            {
                var trigger = CreateTrigger(gesture, command);

                // In the buffered path an earlier trigger for the same gesture is kept, not
                // replaced.
                _shellViewTriggers.Add(trigger);
            }
        }
        
        public void DisableShortcuts(DependencyObject view)
        {
            if (view == null)
                return;

            // Only InputBindingTrigger instances are toggled; other triggers on the view keep
            // their state, and a null view is ignored.
            foreach (var trigger in Interaction.GetTriggers(view).OfType<InputBindingTrigger>())
            {
                trigger.IsEnabled = false;
            }
        }

        public void EnableShortcuts(DependencyObject view)
        {
            if (view == null)
                return;

            foreach (var trigger in Interaction.GetTriggers(view).OfType<InputBindingTrigger>())
            {
                trigger.IsEnabled = true;
            }
        }

        public void OnShellLoaded(IShell shell)
        {
            _shellView = shell.GetView() as DependencyObject;

            var shellTriggers = Interaction.GetTriggers(_shellView);
            foreach (var trigger in _shellViewTriggers)
            {
                shellTriggers.Add(trigger);
            }
            // Clearing the buffer ends the buffered path, since _shellView is now set for later
            // global calls.
            _shellViewTriggers.Clear();
        }

        private static InputBindingTrigger CreateTrigger(InputGesture gesture, ICommand command)
        {
            var trigger = new InputBindingTrigger()
            {
				InputBinding = new InputBinding(new RoutedCommand(), gesture)
			};

            var toggleCommand = command as IToggleCommand;
            if (toggleCommand != null)
            {
                // IToggleCommand gets its own trigger action; every other command uses
                // CommandTriggerAction.
                trigger.Actions.Add(new ToggleCommandTriggerAction(toggleCommand));
            }
            else
            {
                trigger.Actions.Add(new CommandTriggerAction(command));
            }

            return trigger;
        }
    }
}
