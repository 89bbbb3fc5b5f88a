/*
 * An entry for seal numbers that upper-cases its text, disables prediction and spell check, and
 * can hide its content. With IsProtectedEntry true, the text is masked whenever the entry lacks
 * focus and revealed while it has focus. Focus and unfocus handlers do this work and are detached
 * and, if needed, reattached every time that property changes.
 */
using Xamarin.Forms;

namespace Mobile.Controls
{
    public class SealNumberEntry : Entry
    {
        public static readonly BindableProperty IsProtectedEntryProperty = BindableProperty.Create(
    propertyName: nameof(IsProtectedEntry),
    returnType: typeof(bool),
    declaringType: typeof(InputView),
    defaultValue: false);
        public bool IsProtectedEntry
        {
            get => (bool)GetValue(IsProtectedEntryProperty);
            set => SetValue(IsProtectedEntryProperty, value);
        }

        public SealNumberEntry()
        {
            this.TextChanged += (sender, args) =>
            {
                if (sender is Entry entry)
                {
                    // Setting Text here raises TextChanged once more with text that is already
                    // upper case, so nothing further changes; a null Text is replaced by an empty
                    // string.
                    entry.Text = entry.Text?.ToUpper() ?? string.Empty;
                }
            };

            IsTextPredictionEnabled = false;
            IsSpellCheckEnabled = false;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName == nameof(IsProtectedEntry))
            {
                // Unsubscribing before any resubscribe keeps exactly one pair of handlers, however
                // often protection is switched on.
                Focused -= SealNumberEntry_Focused;
                Unfocused -= SealNumberEntry_Unfocused;
                if (IsProtectedEntry)
                {
                    // Protection can be enabled while the user is typing, so the mask starts from
                    // the current focus state.
                    if (IsFocused)
                    {
                        IsPassword = false;
                    }
                    else
                    {
                        IsPassword = true;
                    }

                    Focused += SealNumberEntry_Focused;
                    Unfocused += SealNumberEntry_Unfocused;
                }
                else
                {
                    // Without protection the text always stays visible and no focus handlers
                    // remain.
                    IsPassword = false;
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        private void SealNumberEntry_Unfocused(object sender, FocusEventArgs e)
        {
            IsPassword = true;
        }

        private void SealNumberEntry_Focused(object sender, FocusEventArgs e)
        {
            IsPassword = false;
        }
    }
}
