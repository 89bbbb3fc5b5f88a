/*
 * Holds the tabbed main page's state: its view model, notification service and notification flag.
 */
using Common.Services;
using Common.ViewModels;

using Mobile.ViewModels;

using Xamarin.Forms;

namespace Mobile.Views {
   public partial class MainPage : TabbedPage, IView, IHasUIExtensions {
      public MainViewModel MainViewModel { get; }

      public NotificationService NotificationService { get; }

      /// <summary>
      /// Only MainPage's own code can change this flag; other classes can only read it.
      /// </summary>
      public bool ShowNotification { get; private set; }
   }
}
