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
			// Replaces the page's own dispatcher with the one passed in.
			Dispatcher = dispatcher;
		}
	}
}
