/*
 * Loads the page's compiled XAML layout and attaches a view model that holds a reference back to
 * the page.
 */
using Common.ViewModels;

using Mobile.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncCommandsPage : ContentPage, IView
    {
        public SyncCommandsPage()
        {
            InitializeComponent();

            this.BindingContext = new SyncCommandsViewModel(this);
        }
    }
}
