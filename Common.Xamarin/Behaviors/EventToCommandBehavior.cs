/*
 * Invokes a bindable command each time a named event of the view fires, and keeps an entry's text
 * in upper case. EventToCommandBehavior finds the event by reflection when it is attached and
 * hooks a delegate built from its own handler method. It unhooks that delegate on detach. It
 * follows the view's binding context so that a Command binding resolves against the view model.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Behaviors
{
    /// <summary>
    /// Runs a command each time the named event of the view is raised. The behavior takes the
    /// view's binding context, so the command can be bound.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        private EventInfo _event;
        private Delegate _handler;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // Xamarin.Forms behaviors do not inherit the binding context of the view they are
            // attached to. It is copied here and kept in step by BindingContextChanged, or a bound
            // Command would stay null.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;

            // EventName must be set before the behavior is attached, and it must name an event of
            // the view's runtime type.
            _event = bindable.GetType().GetRuntimeEvent(EventName);
            // OnEvent is turned into a delegate of the event's own handler type. This works for
            // events whose argument type derives from EventArgs, because OnEvent takes (object,
            // EventArgs).
            _handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // The same delegate instance that was added has to be removed, so it is kept in
            // _handler.
            _event.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // A null command, or one whose CanExecute is false, is skipped. The event's arguments
            // are never passed on; the command always gets null.
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }
    }

    /// <summary>
    /// Keeps the entry's text in upper case.
    /// </summary>
    public class ToUpperBehaviour : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// Setting Text raises TextChanged again. On that second pass the text is already upper
        /// case, so the comparison stops the loop. For example, typing "ab" sets "AB", and the next
        /// event sees "AB" equal to its upper form.
        /// </summary>
        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var upper = e.NewTextValue?.ToUpperInvariant();
            if (upper != e.NewTextValue)
            {
                ((Entry)sender).Text = upper;
            }
        }
    }
}
