/*
 * Shows field-level validation messages beside a view. On attach, ValidationBehavior subscribes to
 * CommandValidationError from the resolved event aggregator, or from the default one. It
 * unsubscribes on detach. Each error is handled on the main thread: the behavior picks the message
 * for its field and puts it in a red label that it inserts once into the parent layout.
 */
using System;
using System.Linq;
using Common.Events;
using Xamarin.Forms;

namespace Common.Behaviors
{
    /// <summary>
    /// Shows, in a label placed after the view, the message of the last command validation error
    /// whose member is ValidationFieldName; an error without that member clears it.
    /// </summary>
    public class ValidationBehavior : Behavior<View>
    {
        public static readonly BindableProperty ValidationFieldNameProperty =
            BindableProperty.Create(nameof(ValidationFieldName), typeof(string), typeof(ValidationBehavior));

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(ValidationBehavior));

        private readonly Label _label = new Label { TextColor = Color.Red, IsVisible = false };
        private IDisposable _subscription;

        public string ValidationFieldName
        {
            get { return (string)GetValue(ValidationFieldNameProperty); }
            set { SetValue(ValidationFieldNameProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // Uses the aggregator registered with the resolver when there is one, otherwise
            // EventAggregator.Default. The error must be raised on that same aggregator to be
            // seen.
            var aggregator = DependencyResolver.Current?.GetService(typeof(IEventAggregator)) as IEventAggregator ?? EventAggregator.Default;
            _subscription = aggregator.Observe<CommandValidationError>()
                .Subscribe(error => Device.BeginInvokeOnMainThread(() => Show(bindable, error)));
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _subscription?.Dispose();
            base.OnDetachingFrom(bindable);
        }

        private void Show(View view, CommandValidationError error)
        {
            // Null when Results is null or no result names this field. Every error therefore
            // either sets or clears this field's message.
            Message = error.Results?.FirstOrDefault(x => x.MemberName == ValidationFieldName)?.Message;

            // The label is inserted only once, directly after the view. This happens only when the
            // parent is a Layout<View>; otherwise Message is still set but no label is ever shown.
            if (_label.Parent == null && view.Parent is Layout<View> layout)
            {
                layout.Children.Insert(layout.Children.IndexOf(view) + 1, _label);
            }

            _label.Text = Message;
            _label.IsVisible = Message != null;
        }
    }
}
