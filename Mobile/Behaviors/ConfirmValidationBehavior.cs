/*
 * Computes a three-state match flag for a container number confirmation entry. When either the
 * attached entry or the Reference entry loses focus, IsValid is set to true if both texts are
 * non-empty and identical, false if both are non-empty and differ, and null when either is empty.
 * Both entries share one handler, which reads the attached entry from the field saved during
 * attach.
 */
using Mobile.Controls;
using Xamarin.Forms.Xaml;

namespace Mobile.Behaviors
{
    public class ConfirmValidationBehavior : Xamarin.Forms.Behavior<ContainerNumberEntry>
    {
        private ContainerNumberEntry _bindable;

        public ContainerNumberEntry Reference
        {
            get { return (ContainerNumberEntry)GetValue(ReferenceProperty); }
            set { SetValue(ReferenceProperty, value); }
        }

        public static readonly Xamarin.Forms.BindableProperty ReferenceProperty =
            Xamarin.Forms.BindableProperty.Create("Reference", typeof(ContainerNumberEntry), typeof(ConfirmValidationBehavior), null);

        public bool? IsValid
        {
            get { return (bool?)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public static readonly Xamarin.Forms.BindableProperty IsValidProperty =
            Xamarin.Forms.BindableProperty.Create("IsValid", typeof(bool?), typeof(ConfirmValidationBehavior), null);

        protected override void OnAttachedTo(ContainerNumberEntry bindable)
        {
            base.OnAttachedTo(bindable);
            _bindable = bindable;
            bindable.Unfocused += BindableOnUnfocused;
            // The Reference entry is hooked only if it is already assigned when the behavior
            // attaches; assigning it later adds no handler.
            if (Reference != null)
            {
                Reference.Unfocused += BindableOnUnfocused;
            }

        }

        protected override void OnDetachingFrom(ContainerNumberEntry bindable)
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
            // An empty or null text on either side resets IsValid to null rather than false, so an
            // untouched pair shows no verdict; otherwise the comparison is ordinal, e.g.
            // "MSCU1234567" against "MSCU1234568" gives false.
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
