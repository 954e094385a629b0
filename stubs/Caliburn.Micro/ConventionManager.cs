// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// How elements of one type take part in binding by name.
    /// </summary>
    public class ElementConvention
    {
        public Type ElementType { get; set; }

        /// <summary>
        /// The dependency property that a property of the model binds to.
        /// </summary>
        public Func<DependencyObject, DependencyProperty> GetBindableProperty { get; set; }

        public string ParameterProperty { get; set; }

        /// <summary>
        /// The event that runs an action when the element is named after a method (e.g. "Click"); null: none.
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Binds the element itself when set; otherwise ConventionManager.SetBinding does.
        /// Arguments: view model type, binding path, property at the end of the path, element, convention.
        /// </summary>
        public Func<Type, string, PropertyInfo, FrameworkElement, ElementConvention, bool> ApplyBinding { get; set; }
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> Conventions = new Dictionary<Type, ElementConvention>();

        public static readonly IValueConverter BooleanToVisibilityConverter = new BooleanToVisibilityConverter();

        /// <summary>
        /// Gives a new binding its converter: bool → Visibility for UIElement.Visibility; else none.
        /// </summary>
        public static Action<Binding, DependencyProperty, PropertyInfo> ApplyValueConverter = (binding, bindableProperty, property) =>
        {
            if (bindableProperty == UIElement.VisibilityProperty && property != null && property.PropertyType == typeof(bool))
                binding.Converter = BooleanToVisibilityConverter;
        };

        /// <summary>
        /// Binds the convention's property of the element to the path, unless it is bound already.
        /// Two-way when the model's property has a public setter and the element's property is writable.
        /// </summary>
        public static Func<Type, string, PropertyInfo, FrameworkElement, ElementConvention, bool> SetBinding =
            (viewModelType, path, property, element, convention) =>
            {
                var bindableProperty = convention.GetBindableProperty == null ? null : convention.GetBindableProperty(element);
                if (bindableProperty == null || HasBinding(element, bindableProperty))
                    return false;

                var writable = property != null && property.CanWrite && property.GetSetMethod() != null && !bindableProperty.ReadOnly;
                var binding = new Binding(path) { Mode = writable ? BindingMode.TwoWay : BindingMode.OneWay };

                if (bindableProperty == TextBox.TextProperty)
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                ApplyValueConverter(binding, bindableProperty, property);

                BindingOperations.SetBinding(element, bindableProperty, binding);
                return true;
            };

        static ConventionManager()
        {
            // A nested UserControl is not bound by its name (it must not fall to the ContentControl convention).
            AddElementConvention<UserControl>(null, "DataContext", null);
            AddElementConvention<TextBlock>(TextBlock.TextProperty, "Text", null);
            AddElementConvention<TextBox>(TextBox.TextProperty, "Text", "TextChanged");
            AddElementConvention<RangeBase>(RangeBase.ValueProperty, "Value", "ValueChanged");
            AddElementConvention<ButtonBase>(ContentControl.ContentProperty, "DataContext", "Click");
            AddElementConvention<ToggleButton>(ToggleButton.IsCheckedProperty, "IsChecked", "Click");
            AddElementConvention<Label>(ContentControl.ContentProperty, "Content", null);
            AddElementConvention<ItemsControl>(ItemsControl.ItemsSourceProperty, "DataContext", null);

            // A model in a ContentControl (e.g. a conductor's ActiveItem) is shown through its own view.
            AddElementConvention<ContentControl>(ContentControl.ContentProperty, "DataContext", null)
                .ApplyBinding = (viewModelType, path, property, element, convention) =>
                {
                    if (HasBinding(element, ContentControl.ContentProperty) || HasBinding(element, View.ModelProperty))
                        return false;

                    BindingOperations.SetBinding(element, View.ModelProperty, new Binding(path) { Mode = BindingMode.OneWay });
                    return true;
                };
        }

        /// <summary>
        /// Registers (or replaces) the convention for T and returns it.
        /// </summary>
        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            var convention = new ElementConvention
            {
                ElementType = typeof(T),
                GetBindableProperty = element => bindableProperty,
                ParameterProperty = parameterProperty,
                EventName = eventName
            };

            AddElementConvention(convention);
            return convention;
        }

        /// <summary>
        /// Registers the convention for its ElementType, replacing any there was.
        /// </summary>
        public static void AddElementConvention(ElementConvention convention)
        {
            Conventions[convention.ElementType] = convention;
        }

        /// <summary>
        /// The convention of the most derived registered type that the element type is, or null.
        /// </summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                ElementConvention convention;
                if (Conventions.TryGetValue(type, out convention))
                    return convention;
            }

            return null;
        }

        public static bool HasBinding(DependencyObject element, DependencyProperty property)
        {
            return BindingOperations.GetBindingBase(element, property) != null;
        }

        /// <summary>
        /// The event that triggers actions on elements of the type: that of the most derived registered
        /// convention that names one, or null.
        /// </summary>
        internal static EventInfo GetTriggerEvent(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                ElementConvention convention;
                if (Conventions.TryGetValue(type, out convention) && convention.EventName != null)
                    return elementType.GetEvent(convention.EventName);
            }

            return null;
        }
    }
}
