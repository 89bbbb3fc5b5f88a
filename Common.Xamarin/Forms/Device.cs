/*
 * Hands work to the Xamarin.Forms dispatcher, so callers can reach the UI thread either without
 * waiting or by awaiting the task the action returns.
 */
using System;
using System.Threading.Tasks;

namespace Common.Forms
{
    /// <summary>
    /// Runs work on the UI thread through Xamarin.Forms.
    /// </summary>
    public static class Device
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        public static Task<T> BeginInvokeOnMainThreadAsync<T>(Func<Task<T>> action)
        {
            return global::Xamarin.Forms.Device.InvokeOnMainThreadAsync(action);
        }
    }
}
