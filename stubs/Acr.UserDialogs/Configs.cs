// Stand-in for Acr.UserDialogs: the toast and prompt settings and the prompt's answer.
using System.Drawing;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Whether the loading indicator blocks the screen behind it.
    /// </summary>
    public enum MaskType
    {
        None,
        Clear
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public Color? BackgroundColor { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Ok is false when the prompt was cancelled.
    /// </summary>
    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }
}
