using System;

namespace Common.Logging
{
	/// <summary>
	/// Logs under the category of a type through the configured Common.Logging adapter.
	/// </summary>
	public static class LoggingManager
	{
		public static void LogError<T>(string message, Exception exception)
		{
			LogManager.GetLogger<T>().Error(message, exception);
		}
	}
}
