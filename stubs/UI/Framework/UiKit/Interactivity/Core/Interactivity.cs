// Stand-in for the maker's framework: attached behaviours and event triggers. Interaction keeps a
// collection of each per element; what is added to it is attached to that element. An EventTrigger
// subscribes to the element's event named EventName and calls OnEvent with its args; it is a Freezable
// in a FreezableCollection held by the element, so its bindings resolve against that element.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;

namespace NorveVia.UI.Framework.UiKit.Interactivity.Core
{
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public class EventTrigger : Freezable
    {
        private static readonly MethodInfo HandlerMethod = typeof(EventTrigger).GetMethod(nameof(OnSourceEvent), BindingFlags.Instance | BindingFlags.NonPublic);
        private EventInfo _event;
        private Delegate _handler;
        private DependencyObject _source;

        public string EventName { get; set; }

        protected virtual void OnEvent(EventArgs eventArgs)
        {
        }

        internal void Attach(DependencyObject source)
        {
            _source = source;
            _event = source.GetType().GetEvent(EventName) ?? throw new ArgumentException($"{source.GetType().Name} has no event {EventName}.");
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, HandlerMethod);
            _event.AddEventHandler(source, _handler);
        }

        internal void Detach()
        {
            _event?.RemoveEventHandler(_source, _handler);
            _event = null;
            _source = null;
        }

        private void OnSourceEvent(object sender, EventArgs eventArgs) => OnEvent(eventArgs);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>Attaches what is added to it to its owner, and detaches what is removed.</summary>
    public class AttachableCollection<T> : Collection<T>
    {
        private readonly Action<T> _attach;
        private readonly Action<T> _detach;

        internal AttachableCollection(Action<T> attach, Action<T> detach)
        {
            _attach = attach;
            _detach = detach;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _attach(item);
        }

        protected override void RemoveItem(int index)
        {
            _detach(this[index]);
            base.RemoveItem(index);
        }
    }

    /// <summary>In XAML: &lt;Interaction.Triggers&gt; holds the triggers of an element.</summary>
    public static class Interaction
    {
        // Registered under other names than "Behaviors" and "Triggers": WPF's XAML reader reads a property
        // it finds registered under the accessor's name straight from the element, and would get null
        // instead of calling GetBehaviors or GetTriggers.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(AttachableCollection<Behavior>), typeof(Interaction));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(FreezableCollection<EventTrigger>), typeof(Interaction));

        public static AttachableCollection<Behavior> GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not AttachableCollection<Behavior> behaviors)
            {
                obj.SetValue(BehaviorsProperty, behaviors = new AttachableCollection<Behavior>(b => b.Attach(obj), b => b.Detach()));
            }

            return behaviors;
        }

        public static FreezableCollection<EventTrigger> GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(TriggersProperty) is not FreezableCollection<EventTrigger> triggers)
            {
                triggers = new FreezableCollection<EventTrigger>();
                ((INotifyCollectionChanged)triggers).CollectionChanged += (_, e) =>
                {
                    foreach (EventTrigger trigger in e.OldItems ?? Array.Empty<EventTrigger>())
                    {
                        trigger.Detach();
                    }

                    foreach (EventTrigger trigger in e.NewItems ?? Array.Empty<EventTrigger>())
                    {
                        trigger.Attach(obj);
                    }
                };
                obj.SetValue(TriggersProperty, triggers);
            }

            return triggers;
        }
    }
}
