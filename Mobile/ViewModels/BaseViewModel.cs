/*
 * Fixes the shared generic base view model to IView for mobile view models.
 */
using Common.ViewModels;
using Contracts;

namespace Mobile.ViewModels
{
    public class BaseViewModel : global::Common.ViewModels.BaseViewModel<IView>
    {
        public BaseViewModel(IView view):base(view)
        {
        }
    }
}
