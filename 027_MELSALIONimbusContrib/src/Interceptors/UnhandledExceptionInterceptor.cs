/*
 * Inbound interceptor for handler failures on commands and events. Every failure is logged as a
 * warning along with the message JSON and its delivery count. Once the delivery count reaches the
 * configured maximum, it logs an error. If the message implements ISupportsFailurePublication and
 * yields a non-null event, it publishes that event on the injected Bus. It then dead-letters the
 * brokered message with exception details. Below the maximum it only logs.
 */
using Common.Logging;
using Nimbus;
using Nimbus.Configuration.Settings;
using Nimbus.Interceptors.Inbound;
using Nimbus.MessageContracts;
using Nimbus.PropertyInjection;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MELSALIO.Nimbus.Contrib.Extensions;
using MELSALIO.Nimbus.Contrib.MessageContracts;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static System.Environment;

// adapted from nimbus exception interceptor to prevent rethrow and instead create a failed event for any
// ISupportsFailurePublication.CreateFailureEvent(ex) implementations

namespace MELSALIO.Nimbus.Contrib.Interceptors
{
	public class UnhandledExceptionInterceptor : InboundInterceptor, IRequireBus
	{
		private readonly ILog _log;
		/// <summary>
		/// Holds the delivery limit, compared against BrokeredMessage.DeliveryCount.
		/// </summary>
		private readonly MaxDeliveryAttemptSetting _maxDeliveryAttempts;

		public UnhandledExceptionInterceptor(ILog log, MaxDeliveryAttemptSetting maxDeliveryAttempts)
		{
			_log = log;
			_maxDeliveryAttempts = maxDeliveryAttempts;
		}

		/// <summary>
		/// Set through IRequireBus property injection rather than the constructor, and used only to
		/// publish failure events.
		/// </summary>
		public IBus Bus { get; set; }

		public override async Task OnCommandHandlerError<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage, Exception exception)
		{
			_log.Warn(GetUnhandledExceptionMessage(busCommand, brokeredMessage), exception);

			// With a maximum of 5, deliveries 1 to 4 only warn, and delivery 5 or later takes this
			// branch.
			if (brokeredMessage.DeliveryCount >= _maxDeliveryAttempts.Value)
			{
				_log.ErrorFormat("Exceeded max delivery attempts: {0}={1}", GetTypeName(busCommand), ToJson(busCommand));
				var s = busCommand as ISupportsFailurePublication;
				if (s != null)
				{
					var failureEvent = s.CreateFailureEvent(exception);
					if (failureEvent != null)
					{
						// publish failed event
						_log.Publishing(failureEvent);
						// Publishing comes before dead-lettering. An exception thrown here
						// propagates, so the dead-letter step below is not reached.
						await Bus.Publish(failureEvent);
					}
				}

				await DeadLetterAndIncludeExceptionDetailsAsync(brokeredMessage, exception);
			}
		}

		public override async Task OnEventHandlerError<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage, Exception exception)
		{
			_log.Warn(GetUnhandledExceptionMessage(busEvent, brokeredMessage), exception);

			// Same threshold and steps as the command path, applied to events.
			if (brokeredMessage.DeliveryCount >= _maxDeliveryAttempts.Value)
			{
				_log.ErrorFormat("Exceeded max delivery attempts: {0}={1}", GetTypeName(busEvent), ToJson(busEvent));
				var s = busEvent as ISupportsFailurePublication;
				if (s != null)
				{
					var failureEvent = s.CreateFailureEvent(exception);
					if (failureEvent != null)
					{
						// publish failed event
						_log.Publishing(failureEvent);
						await Bus.Publish(failureEvent);
					}
				}

				await DeadLetterAndIncludeExceptionDetailsAsync(brokeredMessage, exception);
			}
		}

		/// <summary>
		/// Builds a multi-line message from the whole exception tree. It attaches that message, the
		/// type, stack trace, timestamp, machine name and identity as properties of the
		/// dead-lettered message.
		/// </summary>
		private static async Task DeadLetterAndIncludeExceptionDetailsAsync(BrokeredMessage brokeredMessage, Exception exception)
		{
			StringBuilder exceptionDetails = null;
			// The builder starts null and is created inside BuildExceptionDetails, which hands it
			// back through ref.
			BuildExceptionDetails(exception, ref exceptionDetails);

			// add the details of the exception to the properties of the original dead letter for diagnostics
			await brokeredMessage.DeadLetterAsync(new Dictionary<string, object>
			{
				{"ExceptionType", exception.GetType().FullName},
				{"ExceptionMessage", exceptionDetails.ToString()},
				{"ExceptionStackTrace", exception.StackTrace},
				{"ExceptionTimestamp", DateTimeOffset.Now.ToString()},
				{"ExceptionMachineName", MachineName},
				{"ExceptionIdentityName", GetCurrentIdentityName()}
			});
		}

		private static string GetCurrentIdentityName()
		{
			// Yields an empty string when there is no principal or identity, or when the identity
			// is not authenticated.
			return Thread.CurrentPrincipal == null || Thread.CurrentPrincipal.Identity == null || Thread.CurrentPrincipal.Identity.IsAuthenticated == false ? "" : Thread.CurrentPrincipal.Identity.Name;
		}

		private string GetUnhandledExceptionMessage(object message, BrokeredMessage brokeredMessage)
		{
			// The delivery count and the max-attempts setting appear as "(count/max)" ahead of the
			// message JSON.
			return string.Format("Unhandled exception ({2}/{3}) while handling {0}={1}", GetTypeName(message), ToJson(message), brokeredMessage.DeliveryCount, _maxDeliveryAttempts);
		}

		private static string GetTypeName(object obj)
		{
			var typeName = "(null)";
			if (obj != null)
			{
				typeName = obj.GetType().Name;
			}
			return typeName;
		}

		private static string ToJson(object obj)
		{
			// A null message becomes the JSON text null rather than reaching JToken.FromObject.
			if (obj == null) return JsonConvert.SerializeObject(obj, Formatting.Indented);
			var token = JToken.FromObject(obj);
			// JToken is used here so values that are not JSON objects still serialize, and the Jwt
			// mask applies only when the token is an object.
			var jwt = (token as JObject)?.Property("Jwt");
			if (jwt?.Value != null && jwt.Value.Type == JTokenType.String)
			{
				jwt.Value = new JValue("...");
			}
			return token.ToString(Formatting.Indented);
		}

		/// <summary>
		/// Sorry for the recursion, noobie :(
		/// </summary>
		/// <param name="e"></param>
		/// <param name="builder"></param>
		private static void BuildExceptionDetails(Exception e, ref StringBuilder builder)
		{
			// Only the first, outermost call creates the builder, and recursive calls append to
			// that same instance.
			if (builder == null) builder = new StringBuilder();
			if (e != null)
			{
				// Each exception adds one line prefixed with "► ". An AggregateException holding
				// two leaf exceptions yields three lines: its own, then one per inner exception.
				builder.AppendLine("► " + e.Message);
				var aggregateException = e as AggregateException;
				if (aggregateException != null)
				{
					// Build details from aggregate exception and its inner exceptions
					foreach (var innerException in aggregateException.InnerExceptions)
					{
						// InnerExceptions is walked instead of InnerException so that every
						// aggregated failure is listed.
						BuildExceptionDetails(innerException, ref builder);
					}
				}
				else
				{
					// Continue building details recursively for any inner exception
					BuildExceptionDetails(e.InnerException, ref builder);
				}
			}
		}
	}
}
