// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class MessageBinder
    {
        /// <summary>
        /// The arguments for an action's method or guard: each parameter takes the target's property of the
        /// same name (ignoring case), else its default value. (The project's actions take none.)
        /// </summary>
        public static object[] DetermineParameters(ActionExecutionContext context, ParameterInfo[] requiredParameters)
        {
            return requiredParameters.Select(parameter =>
            {
                var property = context.Target.GetType().GetProperties()
                    .FirstOrDefault(x => string.Equals(x.Name, parameter.Name, StringComparison.OrdinalIgnoreCase));

                if (property != null)
                    return property.GetValue(context.Target, null);

                return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
            }).ToArray();
        }
    }
}
