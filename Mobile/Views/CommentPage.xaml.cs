/*
 * Builds the comment page from its compiled XAML, then binds it to a comment view model created
 * for one job step.
 */
using Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPage : ContentPage, IView
    {
        public CommentPage(Contracts.Models.Mobile.JobModel job, string stepId)
        {
            InitializeComponent();

            // The page passes itself, as its IView, to the view model.
            BindingContext = new Mobile.ViewModels.CommentViewModel(this, job, stepId);
        }
    }
}
