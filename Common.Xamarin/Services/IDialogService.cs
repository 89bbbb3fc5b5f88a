using System.Threading.Tasks;

namespace Common.Services
{
    /// <summary>
    /// The loading indicator shown while the app works.
    /// </summary>
    public interface IDialogService
    {
        Task ShowLoadingAsync(string text = null, bool mask = false);

        Task HideLoadingAsync();
    }

    /// <summary>
    /// Short messages shown to the user, by kind.
    /// </summary>
    public interface IToaster
    {
        Task ErrorAsync(string message);

        Task InformationAsync(string message);

        Task WarningAsync(string message);

        Task SuccessAsync(string message);
    }

    /// <summary>
    /// The app's version and build, as the profile page shows them.
    /// </summary>
    public interface IVersionInfo
    {
        string VersionNumber { get; }

        string BuildNumber { get; }
    }
}
