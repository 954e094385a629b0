/*
 * Base class for value converters that can be written inline in XAML, because ProvideValue returns
 * the converter itself instead of needing it declared as a resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace brataVia.Design.Converters
{
    public abstract class ConverterExtension : MarkupExtension, IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Subclasses that are bound two-way must override this, otherwise pushing a value back
            // through the binding throws.
            throw new NotSupportedException("This converter supports only one-way conversion.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
