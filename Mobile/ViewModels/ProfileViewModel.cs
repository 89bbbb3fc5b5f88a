/*
 * Backs a profile screen that shows who is signed in and lets the user sign in or out. On show it
 * queries the current account once, then subscribes to sign-in and sign-out events so FullName,
 * Username and SignedIn stay in step with later changes. Sign-in and sign-out are not applied here
 * directly: the login and logout commands only dispatch SignInCommand or SignOutCommand, and the
 * resulting events update the bound state.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Contracts.Accounts;
using Common.Services;
using Common.ViewModels;
using Common.Xamarin.Forms.Authentication;
using Common.Xamarin.Forms.Authentication.Contracts.Commands;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using Xamarin.Auth;

namespace Mobile.ViewModels
{
    public class ProfileViewModel: BaseViewModel
    {
        private readonly IVersionInfo _versionInfo;

        public ProfileViewModel(IView view) : base(view)
        {
            _versionInfo = this.GetService<IVersionInfo>();
        }

        protected override async Task OnShow()
        {
            await base.OnShow();
            
            var account = await this.DispatchQueryAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery(), false);
            if (account != null)
            {
                BindAccount(account);
                SignedIn = true;
            }
            else
            {
                BindAccount(null);
                SignedIn = false;
            }
            
            OnEvent<SignInEvent>(
                async @event =>
                {
                    BindAccount(@event.Account);
                    SignedIn = true;
                });
            
            OnEvent<SignOutEvent>(
                async @event =>
                {
                    BindAccount(null);
                    SignedIn = false;
                });
        }

        /// <summary>
        /// Passing null sets both FullName and Username to null through the null-conditional
        /// access, which is how sign-out clears the screen.
        /// </summary>
        private void BindAccount(Account account)
        {
            FullName = account?.FullName();
            Username = account?.Username;
        }

        public bool SignedIn
        {
            get => Get<bool>();
            set => Set(value);
        }
        
        public string Username
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string FullName
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <summary>
        /// With a version number of 2.1 and a build number of 17, the text ends in "2.1.17".
        /// </summary>
        public string Version => $"AlbeRa Version: {_versionInfo.VersionNumber}.{_versionInfo.BuildNumber}";

        private async void Logout()
        {
            var result = await this.DisplayAlert("Logout", "You should rather stay logged in, if you do not have connectivity you will be unable to log in again, are you sure?", "Yes", "No");

            // Sign-out is dispatched only when the user confirms with Yes; No leaves the session
            // untouched.
            if (result)
            {
                await this.DispatchCommandAsync(new SignOutCommand(), false);
            }
        }
        
        private async void Login()
        {
            await this.DispatchCommandAsync(new SignInCommand(), false);
        }
        
        public ICommand LogOutCommand => CreateCommand(Logout);
        public ICommand LoginCommand => CreateCommand(Login);
    }
}
