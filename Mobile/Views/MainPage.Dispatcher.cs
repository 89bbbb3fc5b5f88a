#region usings

using Common.ViewModels;
using Contracts.Models.Mobile;
using Mobile.Interfaces;
using Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : TabbedPage, IView, IHasUIExtensions
	{
		/// <summary>
		/// Chains to the parameterless constructor first, so the XAML is loaded before the
		/// dispatcher is assigned.
		/// </summary>
		public MainPage(IDispatcher dispatcher) : this()
		{
			// Keeps the dispatcher passed in; Dispatcher returns it in place of the page's own.
			Dispatcher = dispatcher;
		}

		/// <summary>
		/// The page's own dispatcher has no setter outside Xamarin.Forms, so the one passed in is
		/// held here; without one the page's own is returned.
		/// </summary>
		public new IDispatcher Dispatcher
		{
			get => _dispatcher ?? base.Dispatcher;
			private set => _dispatcher = value;
		}

		private IDispatcher _dispatcher;
	}
}
