/*
 * Checks a container number when its entry loses focus and exposes the outcome through two
 * bindable properties. Attaching subscribes to the entry's Unfocused event and detaching
 * unsubscribes. The handler runs ISO6346.Validate on the text and writes the result flag to
 * IsValid and the message to Message.
 */
using System;
using Common.ViewModels;
using Mobile.Controls;
using Mobile.Validation;
using Xamarin.Forms;

namespace Mobile.Behaviors
{
    public class ContainerNumberValidationBehavior : Behavior<ContainerNumberEntry>, IHasUIExtensions
    {
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(ContainerNumberValidationBehavior), null, BindingMode.TwoWay);

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool?), typeof(ContainerNumberValidationBehavior), null, BindingMode.TwoWay);

        /// <summary>
        /// Three states: null means nothing was checked, while true or false is the last validation
        /// result.
        /// </summary>
        public bool? IsValid
        {
            get { return (bool?)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        protected override void OnAttachedTo(ContainerNumberEntry bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.Unfocused += BindableOnUnfocused;
        }

        protected override void OnDetachingFrom(ContainerNumberEntry bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.Unfocused -= BindableOnUnfocused;
        }

        /// <summary>
        /// Empty text, or a sender that is not a ContainerNumberEntry, clears both properties
        /// instead of validating, so an emptied field shows no message.
        /// </summary>
        private void BindableOnUnfocused(object sender, FocusEventArgs e)
        {
            ContainerNumberEntry entry = sender as ContainerNumberEntry;

            if (string.IsNullOrEmpty(entry?.Text))
            {
                this.Message = null;
                this.IsValid = null;

                return;
            }

            Tuple<bool, string> result = ISO6346.Validate(entry.Text);

            this.IsValid = result.Item1;
            this.Message = result.Item2;
        }
    }
}
