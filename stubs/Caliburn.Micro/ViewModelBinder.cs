// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Binds a view to its model by the names of the view's elements: a name that is a public method of
    /// the model becomes an action on the element's event; otherwise a name that is a property path
    /// (an underscore for each dot) is bound through the element type's convention.
    /// </summary>
    internal static class ViewModelBinder
    {
        public static void Bind(object model, FrameworkElement view)
        {
            view.DataContext = model;

            var modelType = model.GetType();

            foreach (var element in GetNamedElements(view))
            {
                var method = ActionMessage.FindMethod(modelType, element.Name);
                if (method != null)
                {
                    BindAction(model, element);
                    continue;
                }

                var path = element.Name.Replace('_', '.');
                var property = FindPropertyPath(modelType, path);
                if (property == null)
                    continue;

                var convention = ConventionManager.GetElementConvention(element.GetType());
                if (convention == null)
                    continue;

                if (convention.ApplyBinding != null)
                    convention.ApplyBinding(modelType, path, property, element, convention);
                else
                    ConventionManager.SetBinding(modelType, path, property, element, convention);
            }
        }

        /// <summary>
        /// The named FrameworkElements below the view in its logical tree, not looking inside nested
        /// UserControls (their names are their own); templates are not in the logical tree.
        /// </summary>
        public static List<FrameworkElement> GetNamedElements(FrameworkElement view)
        {
            var found = new List<FrameworkElement>();
            var pending = new Queue<object>(LogicalTreeHelper.GetChildren(view).Cast<object>());

            while (pending.Count > 0)
            {
                var element = pending.Dequeue() as FrameworkElement;
                if (element == null)
                    continue;

                if (!string.IsNullOrEmpty(element.Name))
                    found.Add(element);

                if (element is UserControl)
                    continue;

                foreach (var child in LogicalTreeHelper.GetChildren(element))
                    pending.Enqueue(child);
            }

            return found;
        }

        /// <summary>
        /// The last property of a dotted path, walked from the model's type, or null when a step is missing.
        /// </summary>
        public static PropertyInfo FindPropertyPath(Type modelType, string path)
        {
            PropertyInfo property = null;
            var type = modelType;

            foreach (var name in path.Split('.'))
            {
                property = FindProperty(type, name);
                if (property == null)
                    return null;

                type = property.PropertyType;
            }

            return property;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            if (name.Length == 0)
                return null;

            for (var current = type; current != null; current = current.BaseType)
            {
                var property = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }

            if (type.IsInterface)
            {
                return type.GetInterfaces()
                    .Select(x => x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    .FirstOrDefault(x => x != null);
            }

            return null;
        }

        /// <summary>
        /// Makes the element's trigger event (its convention's, e.g. ButtonBase.Click) run the model's
        /// method through an ActionMessage; the message's context lives while the element is loaded.
        /// </summary>
        private static void BindAction(object model, FrameworkElement element)
        {
            var eventInfo = ConventionManager.GetTriggerEvent(element.GetType());
            if (eventInfo == null)
                return;

            var message = new ActionMessage { MethodName = element.Name };
            message.Attach(element, model);

            Delegate handler;
            try
            {
                handler = message.CreateTriggerHandler(eventInfo.EventHandlerType);
            }
            catch (ArgumentException)
            {
                // The event's arguments are not EventArgs (e.g. a struct): it cannot trigger an action.
                message.Detach();
                return;
            }

            eventInfo.AddEventHandler(element, handler);
            element.Unloaded += (sender, e) => message.Detach();
            element.Loaded += (sender, e) => message.Attach(element, model);
        }
    }
}
