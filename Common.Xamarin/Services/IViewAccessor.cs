using System.Linq;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Services
{
    /// <summary>
    /// Gives the view the user sees now.
    /// </summary>
    public interface IViewAccessor
    {
        IView View { get; }
    }

    /// <summary>
    /// The page on top of the application's navigation, modal pages first.
    /// </summary>
    public class ApplicationViewAccessor : IViewAccessor
    {
        public IView View => TopPage as IView;

        internal static Page TopPage
        {
            get
            {
                var root = Application.Current.MainPage;
                return root.Navigation.ModalStack.LastOrDefault() ?? root.Navigation.NavigationStack.LastOrDefault() ?? root;
            }
        }
    }
}
