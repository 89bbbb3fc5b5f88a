namespace Common.Logging
{
	/// <summary>
	/// Hands out a logger for the given name.
	/// </summary>
	public interface ILogProvider
	{
		ILog GetLogger(string name);
	}

}
