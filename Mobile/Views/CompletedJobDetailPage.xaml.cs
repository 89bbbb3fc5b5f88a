/*
 * Tabbed page showing one completed job, bound to a view model built from that job and the page.
 */
using Common.ViewModels;
using Contracts.Models.Mobile;
using Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletedJobDetailPage : TabbedPage, IView
    {
        public CompletedJobDetailPage(JobModel job)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML-built elements already exist when the
            // view model receives the page.
            BindingContext = new CompletedJobDetailViewModel(this, job);
        }
    }
}
