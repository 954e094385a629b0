/*
 * Starts the application around ShellViewModel. Configure builds a MEF container from every
 * assembly Caliburn knows and adds single window manager, event aggregator and connection manager
 * instances. It then resets the shared poll rate and installs action guards and binding
 * conventions. Caliburn resolves views and services through GetInstance, GetAllInstances and
 * BuildUp, all backed by that container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

using Caliburn.Micro;

using brataVia.Device;
using brataVia.Features.Main;
using brataVia.Design.UserControls;

namespace brataVia.Infrastructure
{
    public class BootStrapper : Bootstrapper<ShellViewModel>
    {
        public const int DefaultWait = 10;
        /// <summary>
        /// Shared across the application; it stays 0 until Configure calls SetDefaultWaitTime,
        /// which sets it to DefaultWait.
        /// </summary>
        public static int GlobalPollRate = 0;
        private CompositionContainer container;

        protected override void Configure()
        {
            container = new CompositionContainer(
                new AggregateCatalog(
                    AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>()));

            var batch = new CompositionBatch();

            // Each service is a single instance, so every import of these contracts receives the
            // same object. The container also exports itself.
            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            batch.AddExportedValue<IConnectionManager>(new ConnectionManager());
            batch.AddExportedValue(container);

            container.Compose(batch);
            SetDefaultWaitTime();
            ConfigureActions();
            ConfigureConventions();
        }
        public static void SetDefaultWaitTime()
        {
            // Interlocked.Exchange makes the write atomic for other threads. The comparison only
            // skips a write that would change nothing.
            if (GlobalPollRate != DefaultWait)
                System.Threading.Interlocked.Exchange(ref GlobalPollRate, DefaultWait);
        }
        public static void SetWaitTime(int wait)
        {
            if (GlobalPollRate != wait)
                System.Threading.Interlocked.Exchange(ref GlobalPollRate, wait);
        }                                     

        protected override object GetInstance(Type serviceType, string key)
        {
            // A non-empty key is used as the contract name as it is; otherwise the type's contract
            // name is used. The first matching export is returned, and an exception is thrown when
            // there is none.
            var contract = String.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = container.GetExportedValues<object>(contract);

            if (exports.Count() > 0)
                return exports.First();

            throw new Exception(String.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
        }

        protected override void BuildUp(object instance)
        {
            container.SatisfyImportsOnce(instance);
        }

        private static void ConfigureActions()
        {
            // Replaces Caliburn's action preparation with a search for a guard named 'Can' plus
            // the action name. For a Save action it tries a CanSave method and then a CanSave
            // property getter. A guard that returns Fact is watched through the Fact's
            // PropertyChanged event. Any other property guard is re-evaluated when the target
            // raises PropertyChanged for that name or for all properties.
            ActionMessage.PrepareContext = (context =>
            {
                ActionMessage.SetMethodBinding(context);

                if (context.Target == null || context.Method == null) 
                    return;

                var guardName = "Can" + context.Method.Name;
                var targetType = context.Target.GetType();
                var guard = targetType.GetMethod(guardName);

                if (guard == null)
                {
                    guard = targetType.GetMethod("get_" + guardName);
                    if (guard == null) 
                        return;

                    PropertyChangedEventHandler handler = null;

                    if (typeof(Fact).IsAssignableFrom(guard.ReturnType))
                    {
                        var fact = (Fact)guard.Invoke(context.Target, null);
                        // The handler removes itself once the message is gone, and the Disposing
                        // and Detaching hooks also remove it, so the Fact stops calling into a
                        // detached action. The early return below keeps this CanExecute from being
                        // replaced.
                        handler = (s, e) =>
                        {
                            if (context.Message == null)
                                fact.PropertyChanged -= handler;
                            else context.Message.UpdateAvailability();
                        };

                        fact.PropertyChanged += handler;
                        context.Disposing += delegate { fact.PropertyChanged -= handler; };
                        context.Message.Detaching += delegate { fact.PropertyChanged -= handler; };
                        context.CanExecute = () => fact.Value;
                        return;
                    }
                    else
                    {
                        var inpc = context.Target as INotifyPropertyChanged;
                        if (inpc == null) return;

                        handler = (s, e) =>
                        {
                            if (!String.IsNullOrEmpty(e.PropertyName) && e.PropertyName != guardName)
                                return;

                            if (context.Message == null)
                                inpc.PropertyChanged -= handler;
                            else context.Message.UpdateAvailability();
                        };

                        inpc.PropertyChanged += handler;
                        context.Disposing += delegate { inpc.PropertyChanged -= handler; };
                        context.Message.Detaching += delegate { inpc.PropertyChanged -= handler; };
                    }
                }

                // Reached for guard methods and for property guards on notifying targets. The
                // guard is invoked by reflection on each check, with parameters resolved from the
                // action's context.
                context.CanExecute = () => (bool)guard.Invoke(context.Target, MessageBinder.DetermineParameters(context, guard.GetParameters()));
            });
        }

        private static void ConfigureConventions()
        {
            ConventionManager.AddElementConvention<LedControl>(LedControl.StateProperty, "State", null);

            ConventionManager.AddElementConvention(new ElementConvention()
            {
                ElementType = typeof(NumericEntryControl),
                ApplyBinding = (viewModelType, path, property, element, convention) =>
                {
                    // Controls that already have a binding on either property are left alone.
                    if (ConventionManager.HasBinding(element, NumericEntryControl.UpdateValueProperty) ||
                        ConventionManager.HasBinding(element, NumericEntryControl.ValueProperty))
                        return false;

                    // The names cross over: the control's Value follows the model's UpdateValue
                    // one-way, showing what the device reported. The control's UpdateValue writes
                    // user input into the model's Value two-way, so for Gain the paths are
                    // Gain.UpdateValue and Gain.Value.
                    BindingOperations.SetBinding(element,
                                                NumericEntryControl.ValueProperty,
                                                new Binding(path + ".UpdateValue") { Mode = BindingMode.OneWay }
                    );
                    BindingOperations.SetBinding(element,
                        NumericEntryControl.UpdateValueProperty,
                        new Binding(path + ".Value") { Mode = BindingMode.TwoWay }
                    );

                    return true;
                }
            });

            var boolToLedOffConverter = new Design.Converters.BoolToLedOffConverter();
            var originalApplyValueConverter = ConventionManager.ApplyValueConverter;
            // LED State bindings made by convention get BoolToLedOffConverter in one-way mode, so
            // true lights green and false turns the LED off. All other properties keep Caliburn's
            // own converter handling.
            ConventionManager.ApplyValueConverter = (binding, property, info)  =>
            {
                if (property == LedControl.StateProperty)
                {
                    binding.Converter = boolToLedOffConverter;
                    binding.Mode = BindingMode.OneWay;
                    return;
                }
                originalApplyValueConverter(binding, property, info);
            };

            var originalSetBinding = ConventionManager.SetBinding;
            // When the bound view-model property is an IViewProperty, the path is extended to its
            // Value, so a ViewProperty named Priority binds as Priority.Value.
            ConventionManager.SetBinding = (viewModelType, path, property, element, convention) =>
            {
                if (typeof(IViewProperty).IsAssignableFrom(property.PropertyType))
                {
                    path += ".Value";
                    property = property.PropertyType.GetProperty("Value");
                }
                return originalSetBinding(viewModelType, path, property, element, convention);
            };
        }
    }
}
