namespace Common.Contracts.UI.Events
{
    /// <summary>
    /// Raised once the application has started.
    /// </summary>
    public class ApplicationStartedEvent
    {
    }

    /// <summary>
    /// Raised each time the application comes to the foreground, after a start or a resume.
    /// </summary>
    public class ApplicationOpenedEvent
    {
    }

    /// <summary>
    /// Raised when the application goes to sleep.
    /// </summary>
    public class ApplicationSleepEvent
    {
    }

    /// <summary>
    /// Raised when the application resumes from sleep.
    /// </summary>
    public class ApplicationResumeEvent
    {
    }
}
