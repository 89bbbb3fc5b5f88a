/*
 * Tests of the view-model layer on a running Xamarin.Forms host. TestPage builds an Entry carrying
 * a ValidationBehavior, plus a Label bound to Name, and creates its TestViewModel with itself as
 * the view. FormsFixture.StartAsync shows a page and can register services for it. FormsHost.Ui
 * runs work on the UI thread and waits until that thread is idle. The tests cover show and hide
 * lifecycle with event subscriptions, bindings, command dispatch with validation shown beside the
 * field, and navigation. The "forms" collection keeps them from running in parallel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Behaviors;
using Common.Commands;
using Common.Contracts.UI.Commands;
using Common.Validation;
using Common.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Host;
using Xunit;

namespace Tests.Xamarin
{
    [Collection("forms")]
    public class ViewModelFrameworkTests
    {
        public class Ping
        {
        }

        public class RenameCommand
        {
            public string Name { get; set; }
        }

        public class RenameHandler : ICommandHandlerAsync<RenameCommand>
        {
            /// <summary>
            /// The list is static, so one list is shared by every transient handler instance and
            /// every test. It is never cleared, so assertions use Contains.
            /// </summary>
            public static List<string> Names { get; } = new List<string>();

            public Task ExecuteAsync(RenameCommand command)
            {
                Names.Add(command.Name);
                return Task.CompletedTask;
            }
        }

        public class NameRequired : IValidator<RenameCommand>
        {
            /// <summary>
            /// An empty or null Name yields one result for the field "Name". That field name
            /// matches the Entry's ValidationBehavior.
            /// </summary>
            public IEnumerable<IValidationResult> Validate(RenameCommand argument) =>
                string.IsNullOrEmpty(argument.Name) ? new[] { new ValidationResult("Name", "Name is required") } : new IValidationResult[0];
        }

        public class TestPage : ContentPage, IView
        {
            public TestPage(string title = "test")
            {
                Title = title;
                Entry = new Entry();
                Entry.Behaviors.Add(new ValidationBehavior { ValidationFieldName = "Name" });
                Label = new Label();
                Label.SetBinding(Label.TextProperty, "Name");
                Content = new StackLayout { Children = { Label, Entry } };
                // The view model is created before BindingContext is set, so the Label's binding
                // to Name resolves against it.
                ViewModel = new TestViewModel(this);
                BindingContext = ViewModel;
            }

            public TestViewModel ViewModel { get; }

            public Entry Entry { get; }

            public Label Label { get; }
        }

        public class TestViewModel : BaseViewModel<IView>
        {
            public TestViewModel(IView view) : base(view)
            {
            }

            public int Shown { get; private set; }

            public int Pings { get; private set; }

            public string Name
            {
                get => Get<string>();
                set => Set(value);
            }

            protected override async Task OnShow()
            {
                await base.OnShow();
                Shown++;
                // A Ping subscription is added on every show. The lifecycle test expects hiding to
                // drop it, so pings are counted only while the page is visible.
                OnEvent<Ping>(ping => Pings++);
            }

            public Task<ICommandResponse> Rename(string name) => DispatchCommandAsync(new RenameCommand { Name = name }, false);
        }

        [Fact]
        public async Task A_view_model_shows_with_its_page_and_drops_its_subscriptions_when_hidden()
        {
            var page = new TestPage();
            await FormsFixture.StartAsync(page);
            await FormsHost.Ui.WhenIdleAsync();

            await page.ViewModel.RaiseEventAsync(new Ping());
            await FormsHost.Ui.WhenIdleAsync();
            Assert.Equal(1, page.ViewModel.Shown);
            Assert.Equal(1, page.ViewModel.Pings);

            // Pushing another page hides this one, so the Ping raised next is not counted.
            await FormsHost.Ui.InvokeAsync(() => page.Navigation.PushAsync(new ContentPage()));
            await page.ViewModel.RaiseEventAsync(new Ping());
            await FormsHost.Ui.WhenIdleAsync();
            Assert.Equal(1, page.ViewModel.Pings);

            await FormsHost.Ui.InvokeAsync(() => page.Navigation.PopAsync());
            await FormsHost.Ui.WhenIdleAsync();
            // Popping back shows the page again, and OnShow runs a second time.
            Assert.Equal(2, page.ViewModel.Shown);
        }

        [Fact]
        public async Task A_dispatched_command_runs_its_handler_or_shows_its_validation_beside_the_field()
        {
            var page = new TestPage();
            await FormsFixture.StartAsync(page, services =>
            {
                services.AddTransient<ICommandHandlerAsync<RenameCommand>, RenameHandler>();
                services.AddTransient<IValidator<RenameCommand>, NameRequired>();
            });

            // Name is set on the UI thread, and the binding carries it to the Label.
            await FormsHost.Ui.InvokeAsync(() => page.ViewModel.Name = "Bound");
            Assert.Equal("Bound", page.Label.Text);

            Assert.True((await page.ViewModel.Rename("JOB-7")).Success);
            Assert.Contains("JOB-7", RenameHandler.Names);

            Assert.False((await page.ViewModel.Rename("")).Success);
            // The validation message reaches the page after the failed response returns, so the
            // test waits before reading it.
            await Task.Delay(100);
            await FormsHost.Ui.WhenIdleAsync();
            var behavior = page.Entry.Behaviors.OfType<ValidationBehavior>().Single();
            Assert.Equal("Name is required", behavior.Message);
            // The message is also shown in a visible Label added to the page's StackLayout, next
            // to the Entry.
            Assert.Contains(((StackLayout)page.Content).Children.OfType<Label>(), x => x.Text == "Name is required" && x.IsVisible);
        }

        [Fact]
        public async Task NavigationCommand_pushes_the_page_it_names_with_its_arguments()
        {
            var page = new TestPage();
            await FormsFixture.StartAsync(page, services => services.AddTransient<ICommandHandlerAsync<NavigationCommand>, NavigationCommandHandler>());

            // "Opened" is passed to the TestPage constructor as its title, which is how the test
            // recognizes the pushed page.
            await page.ViewModel.DispatchCommandAsync(new NavigationCommand(typeof(TestPage), "Opened"), false);

            var top = await FormsHost.Ui.InvokeAsync(() => page.Navigation.NavigationStack.Last());
            Assert.Equal("Opened", Assert.IsType<TestPage>(top).Title);
        }
    }
}
