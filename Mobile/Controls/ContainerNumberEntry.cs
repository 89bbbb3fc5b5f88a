/*
 * An entry for container numbers that forces its text to upper case, turns off prediction and
 * spell check, and can mask its content. When IsProtectedEntry is true, the text is masked while
 * the entry is unfocused and shown in clear while it is focused. Focus handlers that are re-wired
 * on each change of that property drive this switch.
 */
using Xamarin.Forms;

namespace Mobile.Controls
{
    public class ContainerNumberEntry : Entry
    {
        public static readonly BindableProperty IsProtectedEntryProperty = BindableProperty.Create(
        propertyName: nameof(IsProtectedEntry),
        returnType: typeof(bool),
        declaringType: typeof(InputView),
        defaultValue: false);
        public bool IsProtectedEntry {
            get => (bool)GetValue(IsProtectedEntryProperty);
            set => SetValue(IsProtectedEntryProperty, value);
        }

        public ContainerNumberEntry()
        {
            this.TextChanged += (sender, args) =>
            {
                if (sender is Entry entry)
                {
                    // Reassigning Text raises TextChanged again, but the value is then already
                    // upper case, so the second pass changes nothing and the loop ends; null text
                    // becomes an empty string.
                    entry.Text = entry.Text?.ToUpper() ?? string.Empty;
                }
            };

            IsTextPredictionEnabled = false;
            IsSpellCheckEnabled = false;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // This override runs for every property change, and only IsProtectedEntry is acted on
            // here; the base call afterwards keeps normal notification for all properties.
            if(propertyName  == nameof(IsProtectedEntry))
            {
                // The handlers are removed first, so setting IsProtectedEntry to true several
                // times never subscribes them twice, and turning it off leaves none attached.
                Focused -= ContainerNumberEntry_Focused;
                Unfocused -= ContainerNumberEntry_Unfocused;
                if (IsProtectedEntry)
                {
                    // The entry may already have focus when protection is switched on, so the
                    // initial mask follows the current focus state instead of always masking.
                    if (IsFocused)
                    {
                        IsPassword = false;
                    }
                    else
                    {
                        IsPassword = true;
                    }

                    Focused += ContainerNumberEntry_Focused;
                    Unfocused += ContainerNumberEntry_Unfocused;
                }
                else
                {
                    IsPassword = false;
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        private void ContainerNumberEntry_Unfocused(object sender, FocusEventArgs e)
        {
            IsPassword = true;
        }

        private void ContainerNumberEntry_Focused(object sender, FocusEventArgs e)
        {
            IsPassword = false;
        }


    }
}
