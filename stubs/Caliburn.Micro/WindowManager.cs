// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        /// <summary>
        /// Shows the model's view modally and returns the window's DialogResult.
        /// </summary>
        bool? ShowDialog(object rootModel);
    }

    /// <summary>
    /// Shows view models in windows. (Its members name no WPF type, so view models that hold one load under Mono.)
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel)
        {
            var window = WindowFactory.Create(rootModel, WindowFactory.FindOwner());
            return window.ShowDialog();
        }
    }

    /// <summary>
    /// Makes the window for a model: its view if that is a Window, else a new Window around it.
    /// The view is bound to the model, the title follows an IScreen's DisplayName, and the screen is
    /// activated here (just before the caller shows the window) and deactivated with close when it closes.
    /// </summary>
    internal static class WindowFactory
    {
        public static Window Create(object rootModel, Window owner)
        {
            if (rootModel == null)
                throw new ArgumentNullException("rootModel");

            var view = ViewLocator.LocateForModel(rootModel);
            if (view == null)
                throw new InvalidOperationException("No view found for " + rootModel.GetType().FullName + ".");

            var window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    DataContext = rootModel
                };
            }

            ViewModelBinder.Bind(rootModel, view);

            if (owner != null && owner != window)
            {
                window.Owner = owner;
                if (window.WindowStartupLocation == WindowStartupLocation.Manual)
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            var screen = rootModel as IScreen;
            if (screen != null)
            {
                if (!ConventionManager.HasBinding(window, Window.TitleProperty))
                {
                    BindingOperations.SetBinding(window, Window.TitleProperty,
                        new Binding("DisplayName") { Source = rootModel, Mode = BindingMode.OneWay });
                }

                window.Closed += (sender, e) => screen.Deactivate(true);
                screen.Activate();
            }

            return window;
        }

        /// <summary>
        /// The window that a new one belongs to: the active one, else the visible main window.
        /// </summary>
        public static Window FindOwner()
        {
            var application = Application.Current;
            if (application == null)
                return null;

            var active = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            if (active != null)
                return active;

            var main = application.MainWindow;
            return main != null && main.IsVisible ? main : null;
        }
    }
}
