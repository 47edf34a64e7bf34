// Stand-in for the maker's framework: a value converter that is also a markup extension, so XAML
// can write {local:SomeConverter} where a converter is expected; it provides itself.
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace NorveVia.UI.Framework.UiKit.Converters.BaseMarkupExtensions
{
    public abstract class ValueConverterMarkupExtension<T> : MarkupExtension, IValueConverter
        where T : ValueConverterMarkupExtension<T>
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
