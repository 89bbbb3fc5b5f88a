using System;
using Xamarin.Forms;

namespace Common.ViewModels
{
    /// <summary>
    /// A page as its view model sees it: its appearance and its navigation.
    /// </summary>
    public interface IView
    {
        event EventHandler Appearing;

        event EventHandler Disappearing;

        INavigation Navigation { get; }
    }

    /// <summary>
    /// Marks a class that uses the UI extension methods of <see cref="UIExtensions"/>.
    /// </summary>
    public interface IHasUIExtensions
    {
    }

    /// <summary>
    /// Marks a page's view model.
    /// </summary>
    public interface IViewModel
    {
    }
}
