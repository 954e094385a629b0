// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Caliburn.Micro
{
    /// <summary>
    /// Starts the program: created as an application resource, it waits for the application's Startup,
    /// then fills AssemblySource, runs Configure, points IoC at GetInstance/GetAllInstances/BuildUp, gives
    /// Execute the UI dispatcher and shows the root view model as the main window.
    /// </summary>
    /// <remarks>
    /// Tests under Mono load this type (through the project's BootStrapper) without PresentationFramework,
    /// so no WPF type may appear here outside a method body; ApplicationHost does the WPF work.
    /// </remarks>
    public class Bootstrapper<TRootModel>
    {
        public Bootstrapper()
        {
            ApplicationHost.WhenStarted(Start);
        }

        private void Start()
        {
            Execute.InitializeWithDispatcher();

            foreach (var assembly in SelectAssemblies())
            {
                if (!AssemblySource.Instance.Contains(assembly))
                    AssemblySource.Instance.Add(assembly);
            }

            Configure();

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;

            ApplicationHost.ShowMainWindow(IoC.GetInstance(typeof(TRootModel), null));
        }

        /// <summary>
        /// The assemblies that views, view models and exports are looked up in: the program's own.
        /// </summary>
        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }
    }
}
