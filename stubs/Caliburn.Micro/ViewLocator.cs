// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds a model's view: the type named as the model with "ViewModel" replaced by "View"
    /// (SystemViewModel → SystemView, CobraNetPage.ViewModel → CobraNetPage.View, ViewModel03 → View03),
    /// in the model's assembly or in AssemblySource.
    /// </summary>
    internal static class ViewLocator
    {
        public static Type LocateTypeForModelType(Type modelType)
        {
            var viewName = modelType.FullName.Replace("ViewModel", "View");
            if (viewName == modelType.FullName)
                return null;

            return new[] { modelType.Assembly }.Concat(AssemblySource.Instance).Distinct()
                .Select(x => x.GetType(viewName, false))
                .FirstOrDefault(x => x != null && typeof(FrameworkElement).IsAssignableFrom(x));
        }

        /// <summary>
        /// A new instance of the model's view, or null when it has none.
        /// </summary>
        public static FrameworkElement LocateForModel(object model)
        {
            var viewType = LocateTypeForModelType(model.GetType());
            return viewType == null ? null : (FrameworkElement)Activator.CreateInstance(viewType);
        }
    }

    /// <summary>
    /// Shows a model inside a ContentControl through the model's own view: the ContentControl convention
    /// binds View.Model to the property, and each new value gets a new view, bound to it by name.
    /// A value without a view is shown as plain content.
    /// </summary>
    internal static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject element)
        {
            return element.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject element, object value)
        {
            element.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as ContentControl;
            if (host == null)
                return;

            var model = e.NewValue;
            var view = model == null || model is string || model is UIElement || model.GetType().IsValueType
                ? null
                : ViewLocator.LocateForModel(model);

            if (view == null)
            {
                host.Content = model;
                return;
            }

            if (view is Window)
                throw new InvalidOperationException(view.GetType().FullName + " is a Window; a page shown inside another view must be a UserControl.");

            ViewModelBinder.Bind(model, view);
            host.Content = view;
        }
    }
}
