/*
 * Builds the tabbed main page and wires its login, status and job tabs to view models. The full
 * constructor calls InitializeComponent first, then asks three of its factories for view models
 * and sets them as the binding contexts of those tabs. It also keeps the given view extensions for
 * later use.
 */
#region Directives

using System;
using Mobile.ViewModels;
using Xamarin.Forms;
using Nrth.Common.Models;
using Common.Xamarin.Forms.ViewModels;
using Common.ViewModels;

#endregion

namespace Mobile.Views
{
    public partial class MainPage : TabbedPage, IView, IHasUIExtensions
    {
        #region Constructors

        /// <summary>
        /// With this constructor UIExtensions stays null.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
        }

        public MainPage(Func<LoginViewModel> lvmFactory,
                        Func<JobsViewModel> jobFactory,
                        Func<ChangePasswordViewModel> cpFactory,
                        Func<SyncViewModel> syncFactory,
                        Func<AlertsViewModel> alertsFactory,
                        Func<NotificationOptionsViewModel> notOptsFactory,
                        Func<PushNotificationsViewModel> pushFactory,
                        ViewExtensions viewExtensions)
        {
            // Must run before the assignments below, because it creates the named child pages they
            // use.
            InitializeComponent();

            // Each factory is called once here, so each tab gets its own view model instance.
            LoginPage.BindingContext = lvmFactory();
            StatusPage.BindingContext = syncFactory();
            JobPage.BindingContext = jobFactory();

            UIExtensions = viewExtensions;
        }

        #endregion

        #region Methods

        #endregion

        #region Properties

        /// <summary>
        /// Get-only, so only a constructor can set it.
        /// </summary>
        public ViewExtensions UIExtensions { get; }
        #endregion
    }
}
