/*
 * Xamarin.Forms page code-behind that loads its compiled XAML and binds it to a checklist view
 * model built for one job.
 */
using Common.ViewModels;
using Mobile.ViewModels;
using Contracts.Models.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepChecklistPage : ContentPage, IView
    {
        public StepChecklistPage(JobModel job)
        {
            InitializeComponent();
            // The view model gets both this page and the job.
            BindingContext = new StepChecklistViewModel(this, job);
        }
    }
}
