/*
 * Builds a tabbed main page from code-built resources and tabs, binds it to a view model that
 * receives the page, and sets its title from app settings each time it appears.
 */
using Common.ViewModels;
using Mobile.Common.Configuration;
using Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage, IView, IHasUIExtensions
    {
        public MainPage()
        {
            // The XAML uses the code-built resources, so they are set first.
            Resources = CreateResources();
            InitializeComponent();
            BuildTabs();
            // The view model is created after the tabs exist.
            MainViewModel = new MainViewModel(this);
            BindingContext = MainViewModel;
        }

        protected override void OnAppearing()
        {
            // The settings are looked up on every appearance, before the base call runs.
            var settings = UIExtensions.GetService<AppSettings>(this);
            Title = settings.Name;

            base.OnAppearing();
        }
    }
}
