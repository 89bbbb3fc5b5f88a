/*
 * Builds two Xamarin.Forms data templates of job action buttons. Each button's command comes from
 * the view model on the element named "Main", and its parameter is the templated job item, so the
 * page's commands receive the job the row shows.
 */
using System.Diagnostics;
using Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
	public partial class MainPage : TabbedPage, IView, IHasUIExtensions
	{
		private DataTemplate LoadJobTemplate()
		{
			return new DataTemplate(() =>
			{
				var acceptButton = new Button();

				// Uses the "Main" element as the source so the path resolves against the page's
				// view model, not the row's job item.
				acceptButton.SetBinding(Button.CommandProperty,
					new Binding("BindingContext.AcceptJobCommand", source: FindByName("Main")));
				// Passes the templated item, i.e. the job, as the command parameter.
				acceptButton.SetBinding(Button.CommandParameterProperty, new TemplateBinding("BindingContext"));
				acceptButton.Text = "Accept";

				return new StackLayout
				{
					HorizontalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal,

					Children =
					{
						acceptButton
					}
				};
			});
		}
		
		private DataTemplate LoadCompletedJobTemplate()
		{
			return new DataTemplate(() =>
			{
				var viewButton = new Button();
				var reopenButton = new Button();

				viewButton.SetBinding(Button.CommandProperty,
					new Binding("BindingContext.NavigateToCompletedJobDetailPageCommand", source: FindByName("Main")));
				viewButton.SetBinding(Button.CommandParameterProperty, new TemplateBinding("BindingContext"));
				viewButton.Text = "View";

				reopenButton.SetBinding(Button.CommandProperty,
					new Binding("BindingContext.ReopenCompletedJobCommand", source: FindByName("Main")));
				reopenButton.SetBinding(Button.CommandParameterProperty, new TemplateBinding("BindingContext"));
				// Path "." binds to the Debugger.IsAttached value read when the row is built, so
				// Reopen shows only if a debugger was attached then.
				reopenButton.SetBinding(IsVisibleProperty, new Binding(".", source: Debugger.IsAttached));
				reopenButton.Text = "Reopen";
				
				return new StackLayout
				{
					HorizontalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal,
					
					Children = {
						viewButton,
						reopenButton
					}
				};
			});
		}
	}
}
