/*
 * Exposes the tabbed page's binding context as its view model.
 */
using Common.ViewModels;
using Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    public partial class MainPage : TabbedPage, IView, IHasUIExtensions
    {
        #region Properties (Public)
        public IViewModel ViewModel
        {
            // Yields null when the context is unset or is not a view model.
            get { return this.BindingContext as IViewModel; }
            set { this.BindingContext = value; }
        }
        #endregion
    }
}
