/*
 * Exposes the page's own Appearing and Disappearing events through the IView interface, so
 * handlers subscribed via the interface attach directly to the TabbedPage events.
 */
using Mobile.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    public partial class MainPage : TabbedPage, global::Common.ViewModels.IView, global::Common.ViewModels.IHasUIExtensions
    {
        /// <summary>
        /// Explicit implementation with no backing field: handlers are stored on the base page
        /// event and removed from it.
        /// </summary>
        event EventHandler global::Common.ViewModels.IView.Appearing
        {
            add { base.Appearing += value; }
            remove { base.Appearing -= value; }
        }

        event EventHandler global::Common.ViewModels.IView.Disappearing
        {
            add { base.Disappearing += value; }
            remove { base.Disappearing -= value; }
        }
    }
}
