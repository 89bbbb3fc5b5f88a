/*
 * Defines the commands for opening pages, going back and showing toasts, and the handlers that
 * carry them out. The navigation handler builds pages by reflection and pushes and pops on the top
 * page's navigation, on the main thread. The toast handler maps the Kind string to an IToaster
 * call. A toast's Kind is always the name of the factory method that made it, and the handler's
 * switch matches on those same names.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Commands;
using Common.Services;
using Xamarin.Forms;

namespace Common.Contracts.UI.Commands
{
    /// <summary>
    /// Opens a page of the given type, built with the given constructor arguments.
    /// </summary>
    public class NavigationCommand
    {
        /// <summary>
        /// Allows creating the command with object-initializer syntax.
        /// </summary>
        public NavigationCommand()
        {
        }

        /// <summary>
        /// With no extra arguments, Args is an empty array, which selects the page's parameterless
        /// constructor.
        /// </summary>
        public NavigationCommand(Type viewType, params object[] args)
        {
            ViewType = viewType;
            Args = args;
        }

        public Type ViewType { get; set; }

        public object[] Args { get; set; }
    }

    /// <summary>
    /// Closes the page on top of the navigation.
    /// </summary>
    public class NavigateBackCommand
    {
    }

    /// <summary>
    /// A short message for the user, by kind.
    /// </summary>
    public class ToastMessageCommand
    {
        public string Message { get; set; }

        public string Kind { get; set; }

        /// <summary>
        /// Kind is the method's own name, for example "Success". ToastMessageCommandHandler
        /// switches on these names.
        /// </summary>
        public static ToastMessageCommand Information(string message) => new ToastMessageCommand { Message = message, Kind = nameof(Information) };

        public static ToastMessageCommand Success(string message) => new ToastMessageCommand { Message = message, Kind = nameof(Success) };

        public static ToastMessageCommand Warning(string message) => new ToastMessageCommand { Message = message, Kind = nameof(Warning) };
    }

    public class NavigationCommandHandler : ICommandHandlerAsync<NavigationCommand>, ICommandHandlerAsync<NavigateBackCommand>
    {
        public Task ExecuteAsync(NavigationCommand command)
        {
            return Forms.Device.BeginInvokeOnMainThreadAsync(async () =>
            {
                // Activator picks the constructor that matches Args. Null Args is treated as no
                // arguments, and arguments that match no constructor make this throw.
                var page = (Page)Activator.CreateInstance(command.ViewType, command.Args ?? new object[0]);
                await ApplicationViewAccessor.TopPage.Navigation.PushAsync(page);
                // The result is a dummy: BeginInvokeOnMainThreadAsync is used in its Func<Task<T>>
                // form, so the lambda must return a value.
                return true;
            });
        }

        public Task ExecuteAsync(NavigateBackCommand command)
        {
            return Forms.Device.BeginInvokeOnMainThreadAsync(async () =>
            {
                var navigation = ApplicationViewAccessor.TopPage.Navigation;
                // An open modal page is closed first. Otherwise it pops only when more than the
                // root page is on the stack, so going back on the root page does nothing.
                if (navigation.ModalStack.Any())
                {
                    await navigation.PopModalAsync();
                }
                else if (navigation.NavigationStack.Count > 1)
                {
                    await navigation.PopAsync();
                }

                return true;
            });
        }
    }

    public class ToastMessageCommandHandler : ICommandHandlerAsync<ToastMessageCommand>
    {
        private readonly IToaster _toaster;

        public ToastMessageCommandHandler(IToaster toaster)
        {
            _toaster = toaster;
        }

        public Task ExecuteAsync(ToastMessageCommand command)
        {
            switch (command.Kind)
            {
                case nameof(ToastMessageCommand.Success):
                    return _toaster.SuccessAsync(command.Message);
                case nameof(ToastMessageCommand.Warning):
                    return _toaster.WarningAsync(command.Message);
                // Information, a null Kind and any unknown Kind all go here. No kind made by this
                // command reaches ErrorAsync.
                default:
                    return _toaster.InformationAsync(command.Message);
            }
        }
    }
}
