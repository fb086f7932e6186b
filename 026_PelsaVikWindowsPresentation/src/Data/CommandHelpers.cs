/*
 * Runs and queries the command of an ICommandSource, and pulls the access-key letter out of
 * underscore-marked label text. Both command methods read Command, CommandParameter and
 * CommandTarget anew on each call. For a RoutedCommand the target falls back to the source itself
 * when no CommandTarget is set, while a plain ICommand gets only the parameter.
 */
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Data
{
    internal static class CommandHelpers
    {
        /// <summary>
        /// An underscore marks the next character as the access key, and two in a row stand for a
        /// literal underscore.
        /// </summary>
        private const char AccessKeyMarker = '_';

        /// <summary>
        /// Does nothing when there is no command or CanExecute returns false, so callers need not
        /// check first; no result is reported back.
        /// </summary>
        public static void ExecuteCommandSource(ICommandSource commandSource)
        {
            var command = commandSource.Command;
            if (command == null)
            {
                return;
            }

            object parameter = commandSource.CommandParameter;
            IInputElement target = commandSource.CommandTarget;

            if (command is RoutedCommand routedCommand)
            {
                if (target == null)
                {
                    // If the source is not an IInputElement either, the target stays null and
                    // RoutedCommand's own null-target handling applies.
                    target = commandSource as IInputElement;
                }

                if (!routedCommand.CanExecute(parameter, target))
                {
                    return;
                }

                routedCommand.Execute(parameter, target);
            }
            else
            {
                if (!command.CanExecute(parameter))
                {
                    return;
                }

                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Chooses the target the same way as ExecuteCommandSource, so the reported state matches
        /// what execution would do; a missing command counts as not executable.
        /// </summary>
        public static bool CanExecuteCommandSource(ICommandSource commandSource)
        {
            var command = commandSource.Command;
            if (command == null)
            {
                return false;
            }

            object parameter = commandSource.CommandParameter;
            IInputElement target = commandSource.CommandTarget;

            if (!(command is RoutedCommand routedCommand))
            {
                return command.CanExecute(parameter);
            }

            if (target == null)
            {
                target = commandSource as IInputElement;
            }

            return routedCommand.CanExecute(parameter, target);

        }

        /// <summary>
        /// Returns the upper-cased character after the first single underscore, or empty when there
        /// is none. Example: "__a_b" skips the doubled run at 0 and 1, then finds "_b" at 3 and
        /// returns "B".
        /// </summary>
        public static string ExtractAccessKey(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            int startingIndex = input.IndexOf(AccessKeyMarker, 0);
            if (startingIndex == -1)
            {
                return string.Empty;
            }

            // The loop stops one short of the end because each hit reads input[i + 1], so a
            // trailing underscore yields no key.
            for (int i = startingIndex; i < input.Length - 1; i++)
            {
                if (!input[i].Equals(AccessKeyMarker))
                {
                    continue;
                }

                // The inner loop moves i to the first character after the run of underscores, and
                // the outer i++ then steps past that character.
                if (input[i + 1].Equals(AccessKeyMarker))
                {
                    // Duplicate underscores, continue.
                    for (; i < input.Length; i++)
                    {
                        if (!input[i].Equals(AccessKeyMarker))
                        {
                            break;
                        }
                    }

                    continue;
                }

                // Otherwise we found one.
                return input[i + 1].ToString().ToUpper();
            }

            // Didn't find any.
            return string.Empty;
        }
    }
}
