// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class MessageBinder
    {
        /// <summary>
        /// The arguments for an action's method: each parameter takes the target's property of the same
        /// name (ignoring case), converted to the parameter's type; else its default value.
        /// </summary>
        public static object[] DetermineParameters(ActionExecutionContext context, ParameterInfo[] requiredParameters)
        {
            var values = new object[requiredParameters.Length];
            var target = context == null ? null : context.Target;

            for (var i = 0; i < requiredParameters.Length; i++)
            {
                var parameter = requiredParameters[i];
                var property = target == null
                    ? null
                    : target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(x => string.Equals(x.Name, parameter.Name, StringComparison.OrdinalIgnoreCase)
                                             && x.CanRead && x.GetIndexParameters().Length == 0);

                values[i] = property != null
                    ? Coerce(property.GetValue(target, null), parameter.ParameterType)
                    : DefaultFor(parameter);
            }

            return values;
        }

        private static object DefaultFor(ParameterInfo parameter)
        {
            if (parameter.HasDefaultValue)
                return parameter.DefaultValue;

            return DefaultOf(parameter.ParameterType);
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        private static object Coerce(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value ?? DefaultOf(type);

            try
            {
                var underlying = Nullable.GetUnderlyingType(type) ?? type;
                return underlying.IsEnum
                    ? Enum.ToObject(underlying, value)
                    : Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return DefaultOf(type);
            }
        }
    }
}
