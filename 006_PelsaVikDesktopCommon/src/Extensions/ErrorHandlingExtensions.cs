/*
 * Wraps actions, functions and tasks so that failures are retried, then logged or shown as an
 * error notification, and then either swallowed or rethrown. The NotifyOnError and LogOnError
 * methods pass their policy straight into Retry or RetryAsync, which works because both policy
 * types derive from RetryOnErrorPolicy. As a result, only the exception left after the last
 * attempt reaches their catch block. A null policy falls back to one of the shared default
 * instances. Once the wrapped call has been attempted, the policy's cleanup callback runs whether
 * it succeeded or failed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using Serilog;

namespace PelsaVik.Desktop.Common.Extensions
{
    public static class ErrorHandlingExtensions
    {
        /// <summary>
        /// These defaults are shared static instances, so setting a property on one changes the
        /// behaviour of every caller that passes a null policy.
        /// </summary>
        public static readonly RetryOnErrorPolicy DefaultRetryOnErrorPolicy = new RetryOnErrorPolicy();
        public static readonly LoggingOnErrorPolicy DefaultLoggingOnErrorPolicy = new LoggingOnErrorPolicy();
        public static readonly NotificationOnErrorPolicy DefaultNotificationOnErrorPolicy = new NotificationOnErrorPolicy();
        /// <summary>
        /// The initializer reads Log.Logger once, when this class is first used. A later
        /// reassignment of Log.Logger is not seen here unless DefaultLogger is also set.
        /// </summary>
        public static ILogger DefaultLogger { get; set; } = Log.Logger;


        #region Logging and errors helpers
        public static void LogError(this ILogger logger, Exception ex)
        {
            logger.Error(ex, ex.Message);
        }

        /// <summary>
        /// Retry settings from the policy apply first. With the default policy (MaxRetry 0, Rethrow
        /// false), the action runs once and any exception is logged, shown and swallowed.
        /// </summary>
        public static void NotifyOnError(this INotificationService notificationService, Action action, NotificationOnErrorPolicy notificationOnErrorPolicy = null)
        {
            // When either argument is null, nothing runs, nothing is logged and the cleanup
            // callback is not invoked.
            if (action == null || notificationService == null)
            {
                return;
            }

            notificationOnErrorPolicy =
                notificationOnErrorPolicy == null ? DefaultNotificationOnErrorPolicy : notificationOnErrorPolicy;

            try
            {
                Retry(action, notificationOnErrorPolicy);
            }
            catch (Exception ex)
            {
                if (!notificationOnErrorPolicy.NoLog)
                {
                    DefaultLogger.LogError(ex);
                }

                // A null or empty NotificationMessage selects the constructor without a custom
                // message. The method name is passed in both cases.
                var notificationViewModel = string.IsNullOrEmpty(notificationOnErrorPolicy.NotificationMessage) ?
                    new ErrorNotificationViewModel(ex, nameof(NotifyOnError)) :
                    new ErrorNotificationViewModel(notificationOnErrorPolicy.NotificationMessage, ex, nameof(NotifyOnError));

                notificationService.AddMessage(notificationViewModel, true);

                if (notificationOnErrorPolicy.Rethrow)
                {
                    // A bare throw keeps the original stack trace. The finally block still runs
                    // the cleanup before the exception leaves.
                    throw;
                }
            }
            finally
            {
                // Runs after success, after a swallowed failure, and before a rethrown exception
                // propagates. A throwing callback would replace any pending exception.
                notificationOnErrorPolicy.CleanUpAction?.Invoke();
            }
        }

        /// <summary>
        /// Returns the function's result on success. When a failure is swallowed it returns
        /// default(T), for example 0 for int or null for a reference type, which callers cannot
        /// tell apart from a genuine default result.
        /// </summary>
        public static T NotifyOnError<T>(this INotificationService notificationService, Func<T> func, NotificationOnErrorPolicy notificationOnErrorPolicy = null)
        {
            if (func == null || notificationService == null)
            {
                return default;
            }

            notificationOnErrorPolicy =
                notificationOnErrorPolicy == null ? DefaultNotificationOnErrorPolicy : notificationOnErrorPolicy;

            try
            {
                return Retry(func, notificationOnErrorPolicy);
            }
            catch (Exception ex)
            {
                if (!notificationOnErrorPolicy.NoLog)
                {
                    DefaultLogger.LogError(ex);
                }

                var notificationViewModel = string.IsNullOrEmpty(notificationOnErrorPolicy.NotificationMessage) ?
                    new ErrorNotificationViewModel(ex, nameof(NotifyOnError)) :
                    new ErrorNotificationViewModel(notificationOnErrorPolicy.NotificationMessage, ex, nameof(NotifyOnError));

                notificationService.AddMessage(notificationViewModel, true);

                if (notificationOnErrorPolicy.Rethrow)
                {
                    throw;
                }
            }
            finally
            {
                notificationOnErrorPolicy.CleanUpAction?.Invoke();
            }

            // Reached only when the catch block swallowed the exception.
            return default;
        }

        /// <summary>
        /// The same flow as NotifyOnError, but retry waits use Task.Delay, so no thread is blocked
        /// between attempts.
        /// </summary>
        public static async Task NotifyOnErrorAsync(this INotificationService notificationService, Func<Task> task, NotificationOnErrorPolicy notificationOnErrorPolicy = null)
        {
            if (task == null || notificationService == null)
            {
                return;
            }

            notificationOnErrorPolicy =
                notificationOnErrorPolicy == null ? DefaultNotificationOnErrorPolicy : notificationOnErrorPolicy;

            try
            {
                // Because the task is awaited inside the try, exceptions thrown asynchronously by
                // the task are caught here too.
                await RetryAsync(task, notificationOnErrorPolicy);
            }
            catch (Exception ex)
            {
                if (!notificationOnErrorPolicy.NoLog)
                {
                    DefaultLogger.LogError(ex);
                }

                var notificationViewModel = string.IsNullOrEmpty(notificationOnErrorPolicy.NotificationMessage) ?
                    new ErrorNotificationViewModel(ex, nameof(NotifyOnErrorAsync)) :
                    new ErrorNotificationViewModel(notificationOnErrorPolicy.NotificationMessage, ex, nameof(NotifyOnErrorAsync));

                notificationService.AddMessage(notificationViewModel, true);

                if (notificationOnErrorPolicy.Rethrow)
                {
                    throw;
                }
            }
            finally
            {
                notificationOnErrorPolicy.CleanUpAction?.Invoke();
            }
        }

        public static async Task<T> NotifyOnErrorAsync<T>(this INotificationService notificationService, Func<Task<T>> task, NotificationOnErrorPolicy notificationOnErrorPolicy = null)
        {
            if (task == null || notificationService == null)
            {
                return default;
            }

            notificationOnErrorPolicy =
                notificationOnErrorPolicy == null ? DefaultNotificationOnErrorPolicy : notificationOnErrorPolicy;

            try
            {
                return await RetryAsync(task, notificationOnErrorPolicy);
            }
            catch (Exception ex)
            {
                if (!notificationOnErrorPolicy.NoLog)
                {
                    DefaultLogger.LogError(ex);
                }

                var notificationViewModel = string.IsNullOrEmpty(notificationOnErrorPolicy.NotificationMessage) ?
                    new ErrorNotificationViewModel(ex, nameof(NotifyOnErrorAsync)) :
                    new ErrorNotificationViewModel(notificationOnErrorPolicy.NotificationMessage, ex, nameof(NotifyOnErrorAsync));

                notificationService.AddMessage(notificationViewModel, true);

                if (notificationOnErrorPolicy.Rethrow)
                {
                    throw;
                }
            }
            finally
            {
                notificationOnErrorPolicy.CleanUpAction?.Invoke();
            }

            return default;
        }

        /// <summary>
        /// Unlike the notification wrappers, a null logger is accepted. It is replaced by
        /// DefaultLogger only when an error actually occurs.
        /// </summary>
        public static void LogOnError(this ILogger logger, Action action, LoggingOnErrorPolicy loggingOnErrorPolicy = null)
        {
            if (action == null)
            {
                return;
            }

            loggingOnErrorPolicy = loggingOnErrorPolicy == null ? DefaultLoggingOnErrorPolicy : loggingOnErrorPolicy;

            try
            {
                Retry(action, loggingOnErrorPolicy);
            }
            catch (Exception ex)
            {
                // Resolving the logger here means a successful call never touches DefaultLogger.
                logger = logger == null ? DefaultLogger : logger;

                logger.LogError(ex);
                if (loggingOnErrorPolicy.Rethrow)
                {
                    throw;
                }
            }
            finally
            {
                loggingOnErrorPolicy.CleanUpAction?.Invoke();
            }
        }

        /// <summary>
        /// Returns default(T) when the exception is logged and swallowed.
        /// </summary>
        public static T LogOnError<T>(this ILogger logger, Func<T> func, LoggingOnErrorPolicy loggingOnErrorPolicy = null)
        {
            if (func == null)
            {
                return default;
            }

            loggingOnErrorPolicy = loggingOnErrorPolicy == null ? DefaultLoggingOnErrorPolicy : loggingOnErrorPolicy;

            try
            {
                return Retry(func, loggingOnErrorPolicy);
            }
            catch (Exception ex)
            {
                logger = logger == null ? DefaultLogger : logger;

                logger.LogError(ex);
                if (loggingOnErrorPolicy.Rethrow)
                {
                    throw;
                }
            }
            finally
            {
                loggingOnErrorPolicy.CleanUpAction?.Invoke();
            }

            return default;
        }

        /// <summary>
        /// The awaited counterpart of LogOnError: it waits between retries without blocking, then
        /// logs the final exception.
        /// </summary>
        public static async Task LogOnErrorAsync(this ILogger logger, Func<Task> task, LoggingOnErrorPolicy loggingOnErrorPolicy = null)
        {
            if (task == null)
            {
                return;
            }

            loggingOnErrorPolicy = loggingOnErrorPolicy == null ? DefaultLoggingOnErrorPolicy : loggingOnErrorPolicy;

            try
            {
                await RetryAsync(task, loggingOnErrorPolicy);
            }
            catch (Exception ex)
            {
                logger = logger == null ? DefaultLogger : logger;

                logger.LogError(ex);
                if (loggingOnErrorPolicy.Rethrow)
                {
                    throw;
                }
            }
            finally
            {
                loggingOnErrorPolicy.CleanUpAction?.Invoke();
            }
        }

        public static async Task<T> LogOnErrorAsync<T>(this ILogger logger, Func<Task<T>> task, LoggingOnErrorPolicy loggingOnErrorPolicy = null)
        {
            if (task == null)
            {
                return default;
            }

            loggingOnErrorPolicy = loggingOnErrorPolicy == null ? DefaultLoggingOnErrorPolicy : loggingOnErrorPolicy;

            try
            {
                return await RetryAsync(task, loggingOnErrorPolicy);
            }
            catch (Exception ex)
            {
                logger = logger == null ? DefaultLogger : logger;

                logger.LogError(ex);
                if (loggingOnErrorPolicy.Rethrow)
                {
                    throw;
                }
            }
            finally
            {
                loggingOnErrorPolicy.CleanUpAction?.Invoke();
            }

            return default;
        }

        /// <summary>
        /// Wraps the action as a function returning null so that a single loop in Retry&lt;T&gt;
        /// serves both forms.
        /// </summary>
        public static void Retry(Action action, RetryOnErrorPolicy retryOnErrorPolicy = null)
        {
            Retry<object>(() =>
            {
                action();
                return null;
            }, retryOnErrorPolicy);
        }

        /// <summary>
        /// Makes MaxRetry + 1 attempts, each preceded by a linearly growing wait. For example, with
        /// MaxRetry 2 and a factor of 3000, the first attempt runs at once, the second after 3000
        /// ms and the third after 6000 ms. If the third attempt throws, its exception propagates
        /// and the earlier exceptions are discarded.
        /// </summary>
        public static T Retry<T>(Func<T> func, RetryOnErrorPolicy retryOnErrorPolicy = null)
        {
            if (func == null)
            {
                return default;
            }

            retryOnErrorPolicy = retryOnErrorPolicy == null ? DefaultRetryOnErrorPolicy : retryOnErrorPolicy;

            // If MaxRetry is negative, the loop body never runs, so the function is not called and
            // default is returned.
            for (var attempted = 0; attempted <= retryOnErrorPolicy.MaxRetry; attempted++)
            {
                try
                {
                    if (attempted > 0)
                    {
                        // Thread.Sleep blocks the calling thread for the whole wait. On a UI
                        // thread this freezes the interface.
                        Thread.Sleep(retryOnErrorPolicy.RetryWaitTimeFactorInMilliseconds * attempted);
                    }

                    return func();
                }
                catch (Exception ex)
                {
                    // Rethrows when no retries are configured, when this was the last allowed
                    // attempt, or when the policy's predicate rejects this exception type.
                    // Otherwise the exception is dropped and the loop tries again.
                    if (retryOnErrorPolicy.MaxRetry == 0 || attempted == retryOnErrorPolicy.MaxRetry ||
                        retryOnErrorPolicy.ShouldNotRetry(ex))
                    {
                        throw;
                    }
                }
            }

            // Reached only when MaxRetry is negative.
            return default;
        }

        /// <summary>
        /// Same attempt and wait pattern as Retry&lt;T&gt;, with Task.Delay instead of
        /// Thread.Sleep.
        /// </summary>
        public static async Task<T> RetryAsync<T>(Func<Task<T>> task, RetryOnErrorPolicy retryOnErrorPolicy = null)
        {
            if (task == null)
            {
                return default;
            }

            retryOnErrorPolicy = retryOnErrorPolicy == null ? DefaultRetryOnErrorPolicy : retryOnErrorPolicy;

            for (var attempted = 0; attempted <= retryOnErrorPolicy.MaxRetry; attempted++)
            {
                try
                {
                    if (attempted > 0)
                    {
                        await Task.Delay(retryOnErrorPolicy.RetryWaitTimeFactorInMilliseconds * attempted);
                    }

                    return await task();
                }
                catch (Exception ex)
                {
                    if (retryOnErrorPolicy.MaxRetry == 0 || attempted == retryOnErrorPolicy.MaxRetry ||
                        retryOnErrorPolicy.ShouldNotRetry(ex))
                    {
                        throw;
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// Adapts a result-less task to RetryAsync&lt;T&gt; by returning null after the await.
        /// </summary>
        public static async Task RetryAsync(Func<Task> task, RetryOnErrorPolicy retryOnErrorPolicy = null)
        {
            await RetryAsync<object>(async () =>
            {
                await task();
                return null;
            }, retryOnErrorPolicy);
        }
        #endregion
    }
}
