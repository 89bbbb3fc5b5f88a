using Xamarin.Forms;

namespace Common.Contracts.UI
{
    /// <summary>
    /// The application, as the holder of its main page.
    /// </summary>
    public interface IApplicationRoot
    {
        Page MainPage { get; set; }
    }
}
