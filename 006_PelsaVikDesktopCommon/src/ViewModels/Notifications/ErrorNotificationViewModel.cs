/*
 * Turns an exception into an error notification. The title is the given message. The body and
 * details are text flattened from the whole inner-exception tree by BuildExceptionDetails. Two
 * clipboard helpers copy that text. The AdvancedDebugFeatures app setting decides whether the
 * stack-trace section is shown.
 */
using System;
using System.Configuration;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;

namespace PelsaVik.Desktop.Common.ViewModels.Notifications
{
    public class ErrorNotificationViewModel : Screen, INotificationMessage
    {
        public ErrorNotificationViewModel(string message, Exception ex, [CallerMemberName] string? propertyName = null)
        {
            ErrorMessageTitle = message;
            Exception = ex;
            // Message holds the messages of the whole exception tree, each tagged with its type
            // name, not only ex.Message.
            Message = BuildExceptionDetails(ex, e => e.Message, true);
            Timestamp = DateTime.Now;
            NotificationType = NotificationType.Error;

            // The parse result is discarded. A setting that is missing or not a valid bool leaves
            // advancedDebugFeatures false, so the stack trace stays collapsed.
            var _ = bool.TryParse(ConfigurationManager.AppSettings["AdvancedDebugFeatures"], out var advancedDebugFeatures);

            StackTraceVisibility = Visibility.Collapsed;
            if (advancedDebugFeatures)
            {
                StackTraceVisibility = Visibility.Visible;
            }

            Details = BuildExceptionDetails(ex, e => e.StackTrace, true);
            // The lambdas read Message and Details when a copy happens, not when they are created.
            ErrorCopyToClipBoard = new CopyToClipBoardViewModel(null, () => Message);
            StackTraceCopyToClipBoard = new CopyToClipBoardViewModel(null, () => Details);
        }

        /// <summary>
        /// The exception's own message becomes the title, so ex must not be null here.
        /// </summary>
        public ErrorNotificationViewModel(Exception ex, [CallerMemberName] string? propertyName = null) : this(ex.Message, ex, propertyName)
        {
        }

        public ErrorNotificationViewModel(ErrorNotificationMessage errorMessage) : this(errorMessage.Message, errorMessage.Exception, errorMessage.PropertyName)
        {
        }

        public Visibility StackTraceVisibility { get; }

        public string Message { get; }
        
        public string ErrorMessageTitle { get; }

        public Exception Exception { get; }

        public CopyToClipBoardViewModel ErrorCopyToClipBoard { get; }

        public CopyToClipBoardViewModel StackTraceCopyToClipBoard { get; }

        public string Details { get; }

        public DateTime Timestamp { get; }

        public NotificationType NotificationType { get; }

        public void Close()
        {
            TryCloseAsync();
        }

        public void CopyDetails()
        {
            StackTraceCopyToClipBoard.CopyToClipBoard();
        }

        /// <summary>
        /// Walks the exception tree depth first and writes one line per exception. Each line has
        /// four dashes per nesting level, then "► ", an optional [TypeName] and the selected
        /// detail. For an AggregateException holding two exceptions, the output is its own line
        /// followed by two lines starting "----► ". A null exception yields an empty string.
        /// </summary>
        public static string BuildExceptionDetails(Exception exception, Func<Exception, string> exceptionDetail, bool includeTypeName = false)
        {
            var builder = new StringBuilder();

            // The delegate is declared before it is assigned so that the lambda can call itself
            // recursively.
            Action<Exception, int> walk = null;
            walk = (e, indent) =>
            {
                if (e is null)
                {
                    return;
                }

                builder.Append('-', indent*4);
                builder.Append("► ");

                if (includeTypeName)
                {
                    builder.Append($"[{e.GetType().Name}] ");
                }

                // The detail can be null, for example StackTrace on an exception that was never
                // thrown; AppendLine then writes only a line break.
                builder.AppendLine(exceptionDetail(e));
                if (e is AggregateException ae)
                {
                    // For aggregates the walk follows every entry in InnerExceptions rather than
                    // the single InnerException, so no branch is skipped.
                    foreach (var inner in ae.InnerExceptions)
                    {
                        walk(inner, indent + 1);
                    }
                }
                else
                {
                    walk(e.InnerException, indent + 1);
                }
            };

            walk(exception, 0);

            return builder.ToString();
        }
    }
}
