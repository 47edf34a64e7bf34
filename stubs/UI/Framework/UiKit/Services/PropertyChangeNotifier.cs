// Stand-in for the maker's framework: a notifier of a dependency property's changes.
using System.Windows;
using System.Windows.Data;

namespace NorveVia.UI.Framework.UiKit.Services
{
    public delegate void PropertyChangeNotifierValueChanged(PropertyChangeNotifier sender, object oldValue, object newValue);

    /// <summary>Raises ValueChanged when the property of the source changes; holds the source weakly through a binding.</summary>
    public sealed class PropertyChangeNotifier : DependencyObject
    {
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier), new PropertyMetadata(null, OnValueChanged));

        public PropertyChangeNotifier(DependencyObject source, DependencyProperty property)
        {
            BindingOperations.SetBinding(this, ValueProperty, new Binding { Path = new PropertyPath(property), Source = source, Mode = BindingMode.OneWay });
        }

        public event PropertyChangeNotifierValueChanged ValueChanged;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = (PropertyChangeNotifier)d;
            notifier.ValueChanged?.Invoke(notifier, e.OldValue, e.NewValue);
        }
    }
}
