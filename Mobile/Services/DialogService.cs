/*
 * Shows loading spinners, alerts and coloured toasts through Acr.UserDialogs. Each call queues its
 * work on the main thread and returns a completed task at once, so awaiting a call does not wait
 * for the dialog. Any exception from UserDialogs is swallowed. ShowLoadingAsync sets the _loading
 * flag and HideLoadingAsync clears it, while _open is set and cleared on the main thread around
 * each Alert or Toast call.
 */
using Acr.UserDialogs;
using Common.Forms;
using Common.Services;
using System.Net.Http;
using System.Threading.Tasks;
using Common;
using Common.Contracts.Accounts;
using Contracts.Models.Mobile;
using Mobile.Handlers.Sync;
using Device = Common.Forms.Device;

namespace Mobile.Services
{
    /// <summary>
    /// Two static flags gate every dialog, one for the loading spinner and one for alerts and
    /// toasts, so while the spinner or any alert or toast is up, further calls are dropped, not
    /// queued.
    /// </summary>
    public class DialogService: IDialogService,IToaster
    {
        private static volatile bool _open;
        private static volatile bool _loading;

        public Task ShowLoadingAsync(string text = null, bool mask = false)
        {
            if (_loading)
            {
                return Task.CompletedTask;
            }
          
            // Set on the calling thread before the main-thread work runs, so a second call right
            // after this one is dropped even if the spinner is not yet visible.
            _loading = true;
            Device.BeginInvokeOnMainThread(()=>
            {
                try
                     {
                        UserDialogs.Instance.ShowLoading(text, mask ? MaskType.Clear : MaskType.None);
                     }
                     catch
                     {
                     }
            });

            return Task.CompletedTask;
        }   


        /// <summary>
        /// Does nothing unless the spinner's flag is set; alerts and toasts never touch it.
        /// </summary>
        public Task HideLoadingAsync()
        {
            if (!_loading)
            {
                return Task.CompletedTask;
            }
            
            Device.BeginInvokeOnMainThread(() =>
            {
                try
            {
                UserDialogs.Instance.HideLoading();
            }
            catch
                     {
                     }
            });
            // Cleared on the calling thread right after the hide is queued, not after it runs.
            _loading = false;
            return Task.CompletedTask;
        }

        public Task ErrorAsync(string message)
        {
            // Both flags are read on the calling thread, while _open itself is only set once the
            // queued work runs on the main thread.
            if (_open || _loading)
            {
                return Task.CompletedTask;
            }
            Device.BeginInvokeOnMainThread(()=>
            {
                _open = true;
                 try
                 {
            // Errors use a modal alert; the other three message kinds use toasts.
            UserDialogs.Instance.Alert(message);
        }
        catch
                 {
                 }
                 finally
                 {
                     // Cleared in finally so a throwing Alert call cannot leave later dialogs
                     // blocked.
                     _open = false;
                 }
            });

            return Task.CompletedTask;
        }

        public Task InformationAsync(string message)
        {
            if (_open || _loading)
            {
                return Task.CompletedTask;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                _open = true;
                try
                {
                    // Plain toast with the default styling of UserDialogs.
                    UserDialogs.Instance.Toast(message);
                }
                catch
                {
                }
                finally
                {
                    _open = false;
                }
            });

            return Task.CompletedTask;
        }

        public Task WarningAsync(string message)
        {
            if (_open || _loading)
            {
                return Task.CompletedTask;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                _open = true;
                try
                {
                    // Warnings differ from information toasts only by the dark orange background;
                    // SuccessAsync uses dodger blue instead.
                    UserDialogs.Instance.Toast(new ToastConfig(message)
                    {
                        BackgroundColor = System.Drawing.Color.DarkOrange
                    });
                }
                catch
                {
                }
                finally
                {
                    _open = false;
                }
            });

            return Task.CompletedTask;
        }

        public Task SuccessAsync(string message)
        {
            if (_open || _loading)
            {
                return Task.CompletedTask;
            }

            Device.BeginInvokeOnMainThread(() =>
            { 

                _open = true;
                 try
                 {
                    UserDialogs.Instance.Toast(new ToastConfig(message){BackgroundColor = System.Drawing.Color.DodgerBlue});
                 }
                 catch
                 {
                 }
                 finally
                 {
                     _open = false;
                 }
               
            });

            return Task.CompletedTask;
        }
    }
}
