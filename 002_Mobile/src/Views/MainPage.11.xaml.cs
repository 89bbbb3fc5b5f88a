using Common.ViewModels;

using Contracts.Models.Mobile;
using Mobile.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlFilePath("Views/MainPage.xaml")]
    public partial class MainPage : TabbedPage, IView, IHasUIExtensions
    {

    }
}
