// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs a method of the model when the element it is attached to fires its trigger event, and keeps the
    /// element enabled only while the action's guard (context.CanExecute) allows it.
    /// </summary>
    /// <remarks>
    /// Its fields and members name only WindowsBase types (DependencyObject), which Mono has: IResult names
    /// ActionExecutionContext, which names this class.
    /// </remarks>
    public class ActionMessage
    {
        private static readonly MethodInfo OnTriggerMethod =
            typeof(ActionMessage).GetMethod("OnTrigger", BindingFlags.NonPublic | BindingFlags.Instance);

        private DependencyObject mSource;
        private ActionExecutionContext mContext;

        /// <summary>
        /// Fills in a new context: by default SetMethodBinding, then a "Can" + method name guard
        /// (a bool method or property of the target; a property's changes are followed).
        /// </summary>
        public static Action<ActionExecutionContext> PrepareContext = context =>
        {
            SetMethodBinding(context);

            if (context.Target == null || context.Method == null)
                return;

            var guardName = "Can" + context.Method.Name;
            var targetType = context.Target.GetType();
            var guard = targetType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => (x.Name == guardName || x.Name == "get_" + guardName) && x.ReturnType == typeof(bool));
            if (guard == null)
                return;

            var inpc = context.Target as INotifyPropertyChanged;
            if (guard.IsSpecialName && inpc != null)
            {
                var message = context.Message;
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == guardName)
                        message.UpdateAvailability();
                };

                inpc.PropertyChanged += handler;
                context.Disposing += delegate { inpc.PropertyChanged -= handler; };
            }

            context.CanExecute = () => (bool)guard.Invoke(context.Target, MessageBinder.DetermineParameters(context, guard.GetParameters()));
        };

        /// <summary>
        /// Sets context.Method to the target's public method named as the message's method name, or null.
        /// </summary>
        public static void SetMethodBinding(ActionExecutionContext context)
        {
            context.Method = context.Target == null || context.Message == null
                ? null
                : FindMethod(context.Target.GetType(), context.Message.MethodName);
        }

        /// <summary>
        /// The type's public instance method of that name (the one with the fewest parameters), or null.
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.Name == name && !x.IsSpecialName && !x.IsGenericMethodDefinition)
                .OrderBy(x => x.GetParameters().Length)
                .FirstOrDefault();
        }

        public string MethodName { get; set; }

        /// <summary>
        /// Raised when the element leaves the screen (Unloaded): handlers added for the context come off then.
        /// </summary>
        public event EventHandler Detaching = delegate { };

        /// <summary>
        /// Enables or disables the element as the context's CanExecute says now (null = enabled).
        /// </summary>
        public void UpdateAvailability()
        {
            Execute.OnUIThread(() =>
            {
                var context = mContext;
                var element = mSource as UIElement;
                if (context == null || element == null)
                    return;

                element.IsEnabled = context.CanExecute == null || context.CanExecute();
            });
        }

        /// <summary>
        /// Makes a new context for the element and the target, prepares it and updates availability.
        /// Does nothing while attached.
        /// </summary>
        internal void Attach(DependencyObject source, object target)
        {
            if (mContext != null)
                return;

            mSource = source;
            mContext = new ActionExecutionContext { Message = this, Source = source, Target = target };

            PrepareContext(mContext);
            UpdateAvailability();
        }

        /// <summary>
        /// Raises Detaching and disposes the context. Does nothing while detached.
        /// </summary>
        internal void Detach()
        {
            var context = mContext;
            if (context == null)
                return;

            Detaching(this, EventArgs.Empty);
            mContext = null;
            context.Dispose();
        }

        internal Delegate CreateTriggerHandler(Type handlerType)
        {
            return Delegate.CreateDelegate(handlerType, this, OnTriggerMethod);
        }

        private void OnTrigger(object sender, EventArgs e)
        {
            Invoke();
        }

        /// <summary>
        /// Runs the method if the guard allows it, with its parameters from MessageBinder; a returned
        /// IResult is executed with the same context.
        /// </summary>
        internal void Invoke()
        {
            var context = mContext;
            if (context == null || context.Target == null || context.Method == null)
                return;

            if (context.CanExecute != null && !context.CanExecute())
                return;

            var parameters = MessageBinder.DetermineParameters(context, context.Method.GetParameters());

            object returnValue;
            try
            {
                returnValue = context.Method.Invoke(context.Target, parameters);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            var result = returnValue as IResult;
            if (result != null)
                result.Execute(context);
        }
    }

    /// <summary>
    /// What one action works with: its message, element, target, method and guard.
    /// </summary>
    public class ActionExecutionContext : IDisposable
    {
        public ActionMessage Message { get; set; }

        /// <summary>
        /// The element the action is attached to (a FrameworkElement).
        /// </summary>
        public DependencyObject Source { get; set; }

        public object Target { get; set; }

        public MethodInfo Method { get; set; }

        /// <summary>
        /// The guard: null means the action can always run.
        /// </summary>
        public Func<bool> CanExecute { get; set; }

        public event EventHandler Disposing = delegate { };

        public void Dispose()
        {
            Disposing(this, EventArgs.Empty);
            Message = null;
            Source = null;
            Target = null;
            Method = null;
            CanExecute = null;
        }
    }
}
