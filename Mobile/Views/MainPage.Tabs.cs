/*
 * Builds the main tabbed screen in code: toolbar icons, three top-level job tabs and the
 * dictionary of converters, button styles and templates that they use. BuildTabs and the
 * Get...Page methods read 'BooleanInverter', 'JobDataTemplate' and 'NotNullBooleanConverter' from
 * Resources, keys that CreateResources defines, so those entries must be in Resources before
 * BuildTabs runs. Each tab is a nested TabbedPage whose lists and views bind by property name to
 * the binding context they inherit from this page. Templates are registered as loader delegates,
 * so the Load methods run only when a template's content is created, and they then read further
 * keys from Resources.
 */
using System.Diagnostics.CodeAnalysis;
using Common.ViewModels;
using Plugin.Iconize;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    [ExcludeFromCodeCoverage]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1122:Use string.Empty for empty strings", Justification = "Using \"\" too many times.")]
    public partial class MainPage : TabbedPage, IView, IHasUIExtensions
    {
        /// <summary>
        /// Adds the toolbar items first and then the three tab pages. Resources lookups here and in
        /// the Get...Page methods use the dictionary indexer, which throws when a key is absent
        /// rather than returning null.
        /// </summary>
        private void BuildTabs()
        {
            this.Title = "AlbeRa";

            // Fetched once and shared by both inverted visibility bindings below.
            var booleanInverter = (IValueConverter)Resources["BooleanInverter"];

            // Connectivity is shown as a pair of items bound to the same flag, one of them through
            // the inverter. When HasConnectivity is false the red icon is visible and the green
            // one hidden; when it is true the two swap.
            var noConnectivityToolbarItem = new IconToolbarItem { Text = "Connectivity Warning", Icon = "fas-wifi", IconColor = Color.Red };
            noConnectivityToolbarItem.SetBinding(IconToolbarItem.IsVisibleProperty, new Binding("HasConnectivity", converter: booleanInverter));
            ToolbarItems.Add(noConnectivityToolbarItem);
            var connectivityToolbarItem = new IconToolbarItem { Text = "Connectivity Warning", Icon = "fas-wifi", IconColor = Color.Green };
            connectivityToolbarItem.SetBinding(IconToolbarItem.IsVisibleProperty, "HasConnectivity");
            ToolbarItems.Add(connectivityToolbarItem);

            // Share appears only while CanShareLoadInfo is true. Its command path, like every
            // toolbar binding here, resolves against the binding context of this page.
            var shareToolbarItem = new IconToolbarItem { AutomationId = "ShareToolbarItem", ClassId = "ShareToolbarItem", Text = "Share", Icon = "fas-share", IconColor = Color.Black };
            shareToolbarItem.SetBinding(MenuItem.CommandProperty, "NavigateToShareCurrentLoadPageCommand");
            shareToolbarItem.SetBinding(IconToolbarItem.IsVisibleProperty, "CanShareLoadInfo");
            ToolbarItems.Add(shareToolbarItem);
            // Has no visibility binding, so Profile stays on the toolbar in every state.
            var profileToolbarItem = new IconToolbarItem { AutomationId = "ProfileToolbarItem", ClassId = "ProfileToolbarItem", Text = "Profile", Icon = "fas-user", IconColor = Color.Black };
            profileToolbarItem.SetBinding(MenuItem.CommandProperty, "NavigateToProfilePageCommand");
            ToolbarItems.Add(profileToolbarItem);

            // Sync follows the connectivity pattern: the black icon shows while HasUnsyncedItems
            // is false and the red one while it is true. Both items run the same command, so
            // either opens the sync page. They also share AutomationId and ClassId, so a lookup by
            // that id can match either item.
            var syncToolbarItem = new IconToolbarItem { AutomationId = "SyncToolbarItem", ClassId = "SyncToolbarItem", Text = "Sync", Icon = "fas-upload", IconColor = Color.Black };
            syncToolbarItem.SetBinding(MenuItem.CommandProperty, "NavigateToSyncPageCommand");
            syncToolbarItem.SetBinding(IconToolbarItem.IsVisibleProperty, new Binding("HasUnsyncedItems", converter: booleanInverter));
            ToolbarItems.Add(syncToolbarItem);
            var unsyncedToolbarItem = new IconToolbarItem { AutomationId = "SyncToolbarItem", ClassId = "SyncToolbarItem", Text = "Sync", Icon = "fas-upload", IconColor = Color.Red };
            unsyncedToolbarItem.SetBinding(MenuItem.CommandProperty, "NavigateToSyncPageCommand");
            unsyncedToolbarItem.SetBinding(IconToolbarItem.IsVisibleProperty, "HasUnsyncedItems");
            ToolbarItems.Add(unsyncedToolbarItem);

            // Insert at 0 and 1 puts these two pages ahead of any children the page already holds,
            // while Add puts the third one last. For example, with one existing child X the order
            // becomes New/Accepted, In Progress, X, Complete/Rejected.
            var newAndAcceptedPage = GetNewAndAcceptedPage();
            this.Children.Insert(0, newAndAcceptedPage);
            var inProgressPage = GetInProgressPage();
            this.Children.Insert(1, inProgressPage);
            var completedAndRejectedPage = GetCompletedAndRejectedPage();
            this.Children.Add(completedAndRejectedPage);
            // Set explicitly so the screen opens on New/Accepted, whatever order the children
            // ended up in.
            this.CurrentPage = newAndAcceptedPage;
        }

        /// <summary>
        /// Returns a new dictionary on each call. Each converter instance is shared by every
        /// binding that reads it. The two button styles read ColorButtonBase, WarnColor and
        /// SuccessColor from the application resources at this moment, so those keys must already
        /// exist there, and later changes to them do not reach these styles. The ControlTemplate
        /// and DataTemplate entries hold only the loader delegates, which run each time content is
        /// created.
        /// </summary>
        private ResourceDictionary CreateResources()
        {
            return new ResourceDictionary
            {
                { "EnumToStringConverter",                  new Converters.EnumToStringConverter() },
                { "JobStatusToBackgroundColorConverter",    new Converters.JobStatusToBackgroundColorConverter() },
                { "NotNullBooleanConverter",                new Converters.NotNullBooleanConverter() },
                { "NullBooleanConverter",                   new Converters.NullBooleanConverter() },
                { "BooleanInverter",                        new Converters.BooleanInverter() },
                { "StringIsNotNullOrEmptyConverter",        new Converters.StringIsNotNullOrEmptyConverter() },
                { "NullObjectGridHeightConverter",          new Converters.NullObjectGridHeightConverter() },
                { "DateToStringValueConverter",             new global::Common.Converters.DateToStringValueConverter() },
                { "BooleanToYesNoValueConverter",           new global::Common.Converters.BooleanToYesNoValueConverter() },
                { "SolasMethodToDescriptionValueConvertor", new Converters.SolasMethodToDescriptionValueConvertor() },
                {
                    "WarnButton", new Style(typeof(Button))
                    {
                        BasedOn = (Style)Application.Current.Resources["ColorButtonBase"],
                        Setters =
                        {
                            new Setter {Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["WarnColor"] }
                        }
                    }
                },
                {
                    "SuccessButton", new Style(typeof(Button))
                    {
                        BasedOn = (Style)Application.Current.Resources["ColorButtonBase"],
                        Setters =
                        {
                            new Setter {Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["SuccessColor"] }
                        }
                    }
                },
                { "InProgressJobActionsControlTemplate", new ControlTemplate(LoadInProgressJobActionsControlTemplate) },
                { "NewJobActionsControlTemplate",        new ControlTemplate(LoadNewJobActionsControlTemplate) },
                { "AcceptedJobActionsControlTemplate",   new ControlTemplate(LoadAcceptedJobActionsControlTemplate) },
                { "CompletedJobActionsControlTemplate",  new ControlTemplate(LoadCompletedJobActionsControlTemplate) },
                { "RejectedJobActionsControlTemplate",   new ControlTemplate(LoadRejectedJobActionsControlTemplate) },
                { "JobDataTemplate",                     new DataTemplate(LoadJobDataTemplate) }
            };
        }

        /// <summary>
        /// Both lists have no BindingContext of their own, so NewJobs and AcceptedJobs resolve
        /// through the context inherited from the main page. Selection is off, so tapping a row
        /// selects nothing and any action has to come from inside the row template.
        /// </summary>
        private TabbedPage GetNewAndAcceptedPage()
        {
            var newJobsListView = new ListView
            {
                AutomationId = "NewJobsListView",
                HasUnevenRows = true,
                ItemTemplate = (DataTemplate)Resources["JobDataTemplate"],
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                // Add empty row at the top to increase padding on top
                Header = new BoxView
                {
                    HeightRequest = 10
                },
                // Add empty row at the bottom to increase padding on bottom
                Footer = new BoxView
                {
                    HeightRequest = 10
                },
            };
            newJobsListView.SetBinding(ListView.ItemsSourceProperty, "NewJobs");

            var newJobsPage = new ContentPage
            {
                Title = "New",
                Content = newJobsListView,
            };

            var acceptedJobsListView = new ListView
            {
                AutomationId = "AcceptedJobsListView",
                HasUnevenRows = true,
                ItemTemplate = (DataTemplate)Resources["JobDataTemplate"],
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                // Add empty row at the top to increase padding on top
                Header = new BoxView
                {
                    HeightRequest = 10
                },
                // Add empty row at the bottom to increase padding on bottom
                Footer = new BoxView
                {
                    HeightRequest = 10
                }
            };
            // The accepted list is hidden while HasAcceptedJobs is false. The new-jobs list has no
            // such binding and keeps its header and footer spacing even when empty.
            acceptedJobsListView.SetBinding(VisualElement.IsVisibleProperty, "HasAcceptedJobs");
            acceptedJobsListView.SetBinding(ListView.ItemsSourceProperty, "AcceptedJobs");

            var acceptedJobsPage = new ContentPage
            {
                Title = "Accepted",
                Content = acceptedJobsListView,
            };

            return new TabbedPage
            {
                Title = "New/Accepted",
                Children = { newJobsPage, acceptedJobsPage }
            };
        }

        private TabbedPage GetInProgressPage()
        {
            // The three in-progress templates live in this nested page's own resources, not in the
            // main dictionary.
            var inProgressPage = new TabbedPage
            {
                Title = "In Progress",
                Resources = new ResourceDictionary
                {
                    { "NoJobInProgressControlTemplate", new ControlTemplate(LoadNoJobInProgressControlTemplate) },
                    { "BookingInfoControlTemplate",     new ControlTemplate(LoadBookingInfoControlTemplate) },
                    { "CTOInfoControlTemplate",         new ControlTemplate(LoadCTOInfoControlTemplate) }
                }
            };

            // Read from the main page's Resources, not from inProgressPage.Resources.
            var notNullBooleanConverter = (IValueConverter)Resources["NotNullBooleanConverter"];

            var bookingInfoView = new TemplatedView
            {
                Triggers =
                {
                    new DataTrigger(typeof(TemplatedView))
                    {
                        // '.' binds to the view's own binding context, which is the in-progress
                        // job set below. The converter's output is matched against "False" and
                        // "True" to pick either the no-job template or the booking template. The
                        // setter values are read from the dictionary once, so the triggers hold
                        // the template objects themselves.
                        Binding = new Binding(".", converter: notNullBooleanConverter),
                        Value = "False",
                        Setters =
                        {
                            new Setter { Property = TemplatedView.ControlTemplateProperty, Value = inProgressPage.Resources["NoJobInProgressControlTemplate"]},
                        }
                    },
                    new DataTrigger(typeof(TemplatedView))
                    {
                        Binding = new Binding(".", converter: notNullBooleanConverter),
                        Value = "True",
                        Setters =
                        {
                            new Setter { Property = TemplatedView.ControlTemplateProperty, Value = inProgressPage.Resources["BookingInfoControlTemplate"]},
                        }
                    }
                }
            };
            // Narrows the view's context to InProgressJob, so the triggers and the chosen template
            // bind relative to that job. Whenever InProgressJob changes the triggers re-evaluate,
            // so a job starting replaces the no-job template.
            bookingInfoView.SetBinding(BindableObject.BindingContextProperty, "InProgressJob");

            var bookingInfoContentPage = new ContentPage
            {
                Title = "Booking Info",
                Content = bookingInfoView
            };

            var ctoInfoView = new TemplatedView
            {
                Triggers =
                {
                    new DataTrigger(typeof(TemplatedView))
                    {
                        // Same trigger pair as the booking view; only the true case differs,
                        // selecting the CTO template. The no-job template object is shared, but
                        // each TemplatedView builds its own content from it.
                        Binding = new Binding(".", converter: notNullBooleanConverter),
                        Value = "False",
                        Setters =
                        {
                            new Setter { Property = TemplatedView.ControlTemplateProperty, Value = inProgressPage.Resources["NoJobInProgressControlTemplate"]},
                        }
                    },
                    new DataTrigger(typeof(TemplatedView))
                    {
                        Binding = new Binding(".", converter: notNullBooleanConverter),
                        Value = "True",
                        Setters =
                        {
                            new Setter { Property = TemplatedView.ControlTemplateProperty, Value = inProgressPage.Resources["CTOInfoControlTemplate"]},
                        }
                    }
                }
            };
            ctoInfoView.SetBinding(BindableObject.BindingContextProperty, "InProgressJob");

            var ctoInfoContentPage = new ContentPage
            {
                Title = "CTO Info",
                Content = ctoInfoView
            };

            // Added in this order, so Booking Info is the first inner tab and CTO Info the second.
            inProgressPage.Children.Add(bookingInfoContentPage);
            inProgressPage.Children.Add(ctoInfoContentPage);

            return inProgressPage;
        }

        private TabbedPage GetCompletedAndRejectedPage()
        {
            // Mirrors the New/Accepted lists, but neither list here sets an AutomationId and
            // neither hides when empty.
            var completedJobsListView = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = (DataTemplate)Resources["JobDataTemplate"],
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                // Add empty row at the top to increase padding on top
                Header = new BoxView
                {
                    HeightRequest = 10
                },
                // Add empty row at the bottom to increase padding on bottom
                Footer = new BoxView
                {
                    HeightRequest = 10
                },
            };
            completedJobsListView.SetBinding(ListView.ItemsSourceProperty, "CompletedJobs");

            var completedJobsPage = new ContentPage
            {
                Title = "Complete",
                Content = completedJobsListView,
            };

            var rejectedJobsListView = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = (DataTemplate)Resources["JobDataTemplate"],
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                // Add empty row at the top to increase padding on top
                Header = new BoxView
                {
                    HeightRequest = 10
                },
                // Add empty row at the bottom to increase padding on bottom
                Footer = new BoxView
                {
                    HeightRequest = 10
                }
            };
            rejectedJobsListView.SetBinding(ListView.ItemsSourceProperty, "RejectedJobs");

            var rejectedJobsPage = new ContentPage
            {
                Title = "Rejected",
                Content = rejectedJobsListView,
            };

            return new TabbedPage
            {
                Title = "Complete/Rejected",
                Children = { completedJobsPage, rejectedJobsPage }
            };
        }

        /// <summary>
        /// The job-action rows come from the templates built in code (MainPage.JobActionsControlTemplates.cs and MainPage.JobActionsDataTemplates.cs); an
        /// in-progress job gets Continue and Cancel as on the Launch tab, a rejected one no
        /// actions. The job card and the in-progress details are the XAML templates of MainPage.xaml.
        /// </summary>
        private object LoadInProgressJobActionsControlTemplate() => CreateJobActionsTemplate("Continue", "BindingContext.NavigateToInProgressPageCommand", "Cancel", "BindingContext.CancelInProgressJobCommand").CreateContent();

        /// <summary>
        /// Each loader builds its template anew and inflates it once, so every control that uses
        /// the template gets its own content tree.
        /// </summary>
        private object LoadNewJobActionsControlTemplate() => CreateOfferedJobActionsTemplate().CreateContent();

        private object LoadAcceptedJobActionsControlTemplate() => CreateAcceptedJobActionsTemplate().CreateContent();

        private object LoadCompletedJobActionsControlTemplate() => LoadCompletedJobTemplate().CreateContent();

        /// <summary>
        /// A new, empty layout is returned on each call, so the template still has a root element
        /// but contains nothing.
        /// </summary>
        private object LoadRejectedJobActionsControlTemplate() => new StackLayout();

        /// <summary>
        /// JobDataTemplate in CreateResources wraps this loader, so the XAML template under this
        /// key is inflated once per row and every row gets its own view tree.
        /// </summary>
        private object LoadJobDataTemplate() => LoadXamlTemplate("JobCardDataTemplate");

        private object LoadNoJobInProgressControlTemplate() => LoadXamlTemplate("NoInProgress");

        private object LoadBookingInfoControlTemplate() => LoadXamlTemplate("JobDetailsControlTemplate");

        private object LoadCTOInfoControlTemplate() => LoadXamlTemplate("InProgressJobDetailsDataTemplate");

        /// <summary>
        /// The ElementTemplate cast accepts either a DataTemplate or a ControlTemplate declared in
        /// XAML. A key that is absent makes the indexer throw, and a value of another type fails
        /// the cast. None of these keys are defined in CreateResources, so Resources must hold them
        /// by the time any template is first inflated.
        /// </summary>
        private object LoadXamlTemplate(string key) => ((ElementTemplate)Resources[key]).CreateContent();
    }
}
