/*
 * Profile screen that loads its XAML layout, then binds it to a view model holding the page.
 */
using Common.ViewModels;
using Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage, IView
    {
        public ProfilePage()
        {
            InitializeComponent();

            // Set after InitializeComponent so the XAML-declared bindings resolve against this
            // view model.
            BindingContext = new ProfileViewModel(this);
        }
    }
}
