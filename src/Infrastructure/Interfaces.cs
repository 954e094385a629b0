using System;
using System.Windows;

namespace brataVia.Infrastructure
{
    /// <summary>
    /// Interface that allow to register and resolve object
    /// </summary>
    public interface IDependencyResolver
    {
        /// <summary>
        /// Registers an object in dependency resolver
        /// </summary>
        /// <typeparam name="T">Type of objects</typeparam>
        /// <param name="obj">object to register</param>
        void Register<T>(T obj);

        /// <summary>
        /// Returns an object with appropriate type
        /// </summary>
        /// <returns>registrated object</returns>
        /// <typeparam name="T">Type of objects</typeparam>
        T Resolve<T>();
    }

    
    /// <summary>
    /// Owns a view and shows it either modeless (Show) or modal (ShowDialog). Result carries the
    /// outcome once shown, and Disposed tells listeners the presenter has ended so they can drop
    /// their references.
    /// </summary>
    public interface IPresenter
    {
        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>The view.</value>
        DependencyObject View { get; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        object Result { get; }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        void Show();

        /// <summary>
        /// Occurs when disposed.
        /// </summary>
        event Action Disposed;

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void ShowDialog();
    }
}
