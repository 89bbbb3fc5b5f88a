/*
 * Exposes the page's Xamarin.Forms Appearing and Disappearing events through IView by forwarding
 * subscriptions to them.
 */
using System;
using Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile.Views
{
    public partial class CompletedJobDetailPage : TabbedPage, IView
    {
        /// <summary>
        /// Add and remove pass each handler to the page event, so removing through IView detaches
        /// that same delegate.
        /// </summary>
        event EventHandler IView.Appearing {
            add {
                this.Appearing += value;
            }
            remove {
                this.Appearing -= value;
            }
        }

        event EventHandler IView.Disappearing {
            add {
                this.Disappearing += value;
            }
            remove {
                this.Disappearing -= value;
            }
        }
    }
}
