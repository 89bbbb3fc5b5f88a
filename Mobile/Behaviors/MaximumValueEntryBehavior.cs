/*
 * Keeps an entry's text to integers no greater than Maximum, checking on each TextChanged event
 * and reverting any change that fails.
 */
using Xamarin.Forms;

namespace Mobile.Behaviors
{
    public class MaximumValueEntryBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to 0, so until it is set any positive number is rejected.
        /// </summary>
        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(int), typeof(MaximumValueEntryBehavior), default(int), BindingMode.TwoWay);

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.TextChanged += EntryOnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.TextChanged -= EntryOnTextChanged;
        }

        private void EntryOnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text is let through so the field can be cleared.
            if (string.IsNullOrEmpty(e.NewTextValue)) return;

            int value;

            // Text that is not an integer, or that overflows int, is replaced by the previous
            // text. For example, typing a letter after 12 restores 12.
            if (!int.TryParse(e.NewTextValue, out value))
            {
                ((Entry)sender).Text = e.OldTextValue;
                return;
            }

            ((Entry)sender).Text = (value > Maximum) ? e.OldTextValue : e.NewTextValue;
        }
    }
}
