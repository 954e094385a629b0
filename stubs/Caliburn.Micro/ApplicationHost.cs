// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.ComponentModel;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// The bootstrapper's WPF side, kept apart so that Bootstrapper&lt;T&gt; itself names no WPF type.
    /// </summary>
    internal static class ApplicationHost
    {
        /// <summary>
        /// Runs the action when the current application starts; does nothing without one or in the designer.
        /// </summary>
        public static void WhenStarted(Action start)
        {
            var application = Application.Current;
            if (application == null || DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            application.Startup += (sender, e) => start();
        }

        /// <summary>
        /// Shows the model's view as the application's main window.
        /// </summary>
        public static void ShowMainWindow(object rootModel)
        {
            var window = WindowFactory.Create(rootModel, null);
            Application.Current.MainWindow = window;
            window.Show();
        }
    }
}
