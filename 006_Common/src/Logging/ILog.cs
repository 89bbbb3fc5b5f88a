using System;

namespace Common.Logging
{
	/// <summary>
	/// Each level takes any object as the message, with an optional exception.
	/// </summary>
	public interface ILog
	{
		void Debug(object message);
		void Debug(object message, Exception t);
		void Error(object message);
		void Error(object message, Exception t);
		void Fatal(object message);
		void Fatal(object message, Exception t);
		void Info(object message);
		void Info(object message, Exception t);
		void Warn(object message);
		void Warn(object message, Exception t);

		/// <summary>
		/// Checked before logging so costly messages need not be built when the level is off.
		/// </summary>
		bool IsDebugEnabled { get; }

		bool IsErrorEnabled { get; }

		bool IsFatalEnabled { get; }

		bool IsInfoEnabled { get; }

		bool IsWarnEnabled { get; }
	}

}
