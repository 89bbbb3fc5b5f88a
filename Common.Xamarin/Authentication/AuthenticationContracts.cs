using Xamarin.Auth;

namespace Common.Xamarin.Forms.Authentication.Contracts.Commands
{
    /// <summary>
    /// Starts an interactive sign-in.
    /// </summary>
    public class SignInCommand
    {
    }
}

namespace Common.Xamarin.Forms.Authentication.Contracts.Events
{
    /// <summary>
    /// A user signed in; the account is stored.
    /// </summary>
    public class SignInEvent
    {
        public Account Account { get; set; }
    }

    public class SignOutEvent
    {
    }

    /// <summary>
    /// A different user signed in than the one stored before.
    /// </summary>
    public class AccountChangedEvent
    {
        public Account Account { get; set; }
    }

    /// <summary>
    /// The data kept on the device must go.
    /// </summary>
    public class DeleteDataEvent
    {
    }
}
