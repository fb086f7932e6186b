/*
 * Extension methods on ILog that write one debug line per bus message, naming the message type and
 * dumping its indented JSON. Each method checks for a null log and debug level before doing any
 * work, then returns the same log so calls can be chained. GetTypeName and ToJson build every
 * line, and ToJson replaces a string "Jwt" property with an ellipsis before printing.
 */
using Common.Logging;
using Nimbus.MessageContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

// ReSharper disable CheckNamespace

namespace MELSALIO.Nimbus.Contrib.Extensions
{
	public static class LogExtensions
	{
		/// <summary>
		/// Text written in place of a string Jwt property value in the JSON output.
		/// </summary>
		const string Ellipses = "...";

		public static ILog Handling(this ILog log, IBusCommand c)
		{
			// The null and level checks come first, so the message is never serialized to JSON
			// when debug output is off.
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Handling command: {0}={1}", GetTypeName(c), ToJson(c));
			}
			// Returning the log lets a caller chain further calls on the same logger.
			return log;
		}

		public static ILog Handling(this ILog log, IBusEvent e)
		{
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Handling event: {0}={1}", GetTypeName(e), ToJson(e));
			}
			return log;
		}

		public static ILog Handling<TRequest, TResponse>(this ILog log, IBusRequest<TRequest, TResponse> request)
			where TRequest : IBusRequest<TRequest, TResponse>
			where TResponse : IBusResponse
		{
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Handling request: {0}={1}", GetTypeName(request), ToJson(request));
			}
			return log;
		}

		public static ILog Handling<TRequest, TResponse>(this ILog log, IBusMulticastRequest<TRequest, TResponse> request)
			where TRequest : IBusMulticastRequest<TRequest, TResponse>
			where TResponse : IBusMulticastResponse
		{
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Handling multicast request: {0}={1}", GetTypeName(request), ToJson(request));
			}
			return log;
		}

		public static ILog Sending(this ILog log, IBusCommand c)
		{
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Sending command: {0}={1}", GetTypeName(c), ToJson(c));
			}
			return log;
		}

		public static ILog SendingAt(this ILog log, IBusCommand c, DateTimeOffset deliveryTime)
		{
			if (log != null && log.IsDebugEnabled)
			{
				// The "O" round-trip format prints the delivery time with its offset, between the
				// type name and the JSON.
				log.DebugFormat("Sending command: {0}@{1:O}={2}", GetTypeName(c), deliveryTime, ToJson(c));
			}
			return log;
		}

		public static ILog Publishing(this ILog log, IBusEvent e)
		{
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Publishing event: {0}={1}", GetTypeName(e), ToJson(e));
			}
			return log;
		}

		public static ILog Requesting<TRequest, TResponse>(this ILog log, IBusRequest<TRequest, TResponse> request)
			where TRequest : IBusRequest<TRequest, TResponse>
			where TResponse : IBusResponse
		{
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Requesting request: {0}={1}", GetTypeName(request), ToJson(request));
			}
			return log;
		}

		public static ILog Requesting<TRequest, TResponse>(this ILog log, IBusMulticastRequest<TRequest, TResponse> request)
			where TRequest : IBusMulticastRequest<TRequest, TResponse>
			where TResponse : IBusMulticastResponse
		{
			if (log != null && log.IsDebugEnabled)
			{
				log.DebugFormat("Multicasting request: {0}={1}", GetTypeName(request), ToJson(request));
			}
			return log;
		}

		/// <summary>
		/// Yields the literal "(null)" for a null message instead of throwing, and otherwise the
		/// short type name without its namespace.
		/// </summary>
		private static string GetTypeName(object obj)
		{
			var typeName = "(null)";
			if (obj != null)
			{
				typeName = obj.GetType().Name;
			}
			return typeName;
		}

		/// <summary>
		/// JObject.FromObject expects an object that serializes to a JSON object.
		/// </summary>
		private static string ToJson(object obj)
		{
			var jsonString = JObject.FromObject(obj);
			var jwt = jsonString.Property("Jwt");
			// Only a top-level Jwt property that holds a string is masked; a null, number or
			// nested Jwt is printed as it is.
			if (jwt?.Value != null && jwt.Value.Type == JTokenType.String)
			{
				jwt.Value = new JValue(Ellipses);
			}
			return jsonString.ToString(Formatting.Indented);
		}
	}
}
