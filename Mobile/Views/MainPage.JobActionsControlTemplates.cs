/*
 * Builds control templates that show two centred buttons side by side for a job: Accept and Reject
 * for offered jobs, Prepare and Cancel for accepted ones. Each button's command is taken from the
 * view model behind the element named "Main", and the job itself is passed as the command
 * parameter.
 */
using Mobile.Services;
using Mobile.ViewModels;
using Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Common.Services;
using Contracts.Models.Mobile;
using Common.Converters;

namespace Mobile.Views
{
    public partial class MainPage : TabbedPage, IView, IHasUIExtensions
    {
        private ControlTemplate CreateOfferedJobActionsTemplate()
        {
            return CreateJobActionsTemplate("Accept", "BindingContext.AcceptJobCommand", "Reject", "BindingContext.RejectJobCommand");
        }

        private ControlTemplate CreateAcceptedJobActionsTemplate()
        {
            return CreateJobActionsTemplate("Prepare", "BindingContext.PrepareJobCommand", "Cancel", "BindingContext.CancelAcceptedJobCommand");
        }

        private ControlTemplate CreateJobActionsTemplate(string actionText, string actionCommandPath, string warnText, string warnCommandPath)
        {
            // The factory runs each time the template is applied, so every templated control gets
            // its own buttons and bindings.
            return new ControlTemplate(() =>
            {
                var buttons = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };

                var actionButton = new Button();
                // The path starts with BindingContext, so the command is read from the page-level
                // element's view model rather than from the job the template displays.
                actionButton.SetBinding(Button.CommandProperty, new Binding(actionCommandPath, source: this.FindByName<object>("Main")));
                // Passes the templated control's own BindingContext, the job shown there, so one
                // shared command knows which job to act on.
                actionButton.SetBinding(Button.CommandParameterProperty, new TemplateBinding("BindingContext"));
                actionButton.Text = actionText;
                buttons.Children.Add(actionButton);

                var warnButton = new Button();
                warnButton.SetBinding(Button.CommandProperty, new Binding(warnCommandPath, source: this.FindByName<object>("Main")));
                warnButton.SetBinding(Button.CommandParameterProperty, new TemplateBinding("BindingContext"));
                // A dynamic resource lets the second button follow any later change to the
                // "WarnButton" style.
                warnButton.SetDynamicResource(VisualElement.StyleProperty, "WarnButton");
                warnButton.Text = warnText;
                buttons.Children.Add(warnButton);

                return buttons;
            });
        }
    }
}
