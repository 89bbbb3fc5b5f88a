using Common.ViewModels;
using Mobile.Common.Configuration;
using Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlFilePath("Views/MainPage.xaml")]
    public partial class MainPage : TabbedPage, IView, IHasUIExtensions
    {
        public MainPage()
        {
            InitializeComponent();
            // InitializeComponent must run first so the XAML-built tabs exist before the view
            // model receives this page.
            BindingContext = new MainViewModel(this);
        }

        protected override void OnAppearing()
        {
            // The title is read on every appearance, so a changed AppSettings name shows the next
            // time the page appears.
            var settings = UIExtensions.GetService<AppSettings>(this);
            Title = settings.Name;

            base.OnAppearing();
        }
    }
}
