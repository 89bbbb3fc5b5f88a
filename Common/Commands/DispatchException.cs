/*
 * Exception for failed dispatches whose inner exception's message is the command serialized as
 * indented JSON, with the real cause nested beneath that.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Common.Serialization;

namespace Common.Commands
{
	public class DispatchException : Exception
	{
		private DispatchException(object obj, Exception innerException) : base(GenerateMessage(obj), innerException)
		{
		}

		/// <summary>
		/// Nests a private DispatchException carrying the serialized command, which in turn wraps
		/// innerException.
		/// </summary>
		public DispatchException(string message, object obj, Exception innerException) : base(message, new DispatchException(obj, innerException))
		{
		}

		protected DispatchException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		private static string GenerateMessage(object command)
		{
			var settings = new JsonSerializerSettings
			{
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				Error = (sender, args) =>
				{
					// Serialization errors are marked handled and skipped, so building the message
					// does not throw.
					args.ErrorContext.Handled = true;
				}
			};
			settings.Converters.Add(new IgnoreBinaryJsonConverter());
			return JsonConvert.SerializeObject(command, Formatting.Indented, settings);
		}
	}
}
