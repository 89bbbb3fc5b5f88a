/*
 * Xamarin.Forms page that loads its compiled XAML and binds to a view model built from the page
 * and a job.
 */
using Common.ViewModels;
using Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareCurrentLoadPage : ContentPage, IView
    {
        public ShareCurrentLoadPage(Contracts.Models.Mobile.JobModel job)
        {
            InitializeComponent();

            // Set after InitializeComponent so the XAML bindings resolve against this view model.
            BindingContext = new ShareCurrentLoadViewModel(this, job);
        }
    }
}
