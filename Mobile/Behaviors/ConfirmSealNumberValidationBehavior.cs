/*
 * Computes a three-state match flag for a seal number confirmation entry. Whenever the attached
 * entry or the Reference entry loses focus, IsValid becomes true if both texts are non-empty and
 * equal, false if both are non-empty but differ, and null while either is empty. The attached
 * entry is saved at attach time so that the shared unfocus handler can read it whichever entry
 * raised the event.
 */
using Mobile.Controls;
using Xamarin.Forms.Xaml;

namespace Mobile.Behaviors
{
    public class ConfirmSealNumberValidationBehavior : Xamarin.Forms.Behavior<SealNumberEntry>
    {
        private SealNumberEntry _bindable;

        public SealNumberEntry Reference
        {
            get { return (SealNumberEntry)GetValue(ReferenceProperty); }
            set { SetValue(ReferenceProperty, value); }
        }

        public static readonly Xamarin.Forms.BindableProperty ReferenceProperty =
            Xamarin.Forms.BindableProperty.Create("Reference", typeof(SealNumberEntry), typeof(ConfirmSealNumberValidationBehavior), null);

        public bool? IsValid
        {
            get { return (bool?)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public static readonly Xamarin.Forms.BindableProperty IsValidProperty =
            Xamarin.Forms.BindableProperty.Create("IsValid", typeof(bool?), typeof(ConfirmSealNumberValidationBehavior), null);

        protected override void OnAttachedTo(SealNumberEntry bindable)
        {
            base.OnAttachedTo(bindable);
            _bindable = bindable;
            bindable.Unfocused += BindableOnUnfocused;
            // Reference must already be set when the behavior attaches; only then do its unfocus
            // events also trigger the comparison.
            if (Reference != null)
            {
                Reference.Unfocused += BindableOnUnfocused;
            }

        }

        protected override void OnDetachingFrom(SealNumberEntry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.Unfocused -= BindableOnUnfocused;
            if (Reference != null)
            {
                Reference.Unfocused -= BindableOnUnfocused;

            }

        }

        private void BindableOnUnfocused(object sender, Xamarin.Forms.FocusEventArgs focusEventArgs)
        {
            // The string comparison is ordinal and case-sensitive, e.g. "AB12" against "AB12"
            // gives true and "AB12" against "AB13" gives false.
            if (!string.IsNullOrEmpty(Reference?.Text) && !string.IsNullOrEmpty(_bindable?.Text))
            {
                IsValid = Reference.Text == _bindable.Text;
            }
            else
            {
                IsValid = null;
            }


        }
    }
}
