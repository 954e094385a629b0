/*
 * Wraps an Action and an optional Fact as a WPF ICommand. Execute runs the action, and CanExecute
 * returns the Fact's Value, or true when no Fact was given. Each PropertyChanged from the Fact
 * raises CanExecuteChanged through the dispatcher captured in the constructor, so handlers run on
 * the thread that built the command.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using brataVia.Infrastructure;

namespace brataVia.Design.Commands
{
    public class DelegatingCommand : ICommand
    {
        readonly Action mAction;
        readonly Fact mCanExecute;

        public DelegatingCommand(Action action, Fact canExecute)
        {
            mAction = action;
            mCanExecute = canExecute;

            var dispatcher = Dispatcher.CurrentDispatcher;

            if (canExecute != null)
                mCanExecute.PropertyChanged += (sender, args) =>
                {
                    dispatcher.Invoke(CanExecuteChanged, this, EventArgs.Empty);
                };
        }

        public void Execute(object parameter)
        {
            mAction();
        }

        public bool CanExecute(object parameter)
        {
            if (mCanExecute == null)
                return true;

            return mCanExecute.Value;
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate.
        /// </summary>
        public event EventHandler CanExecuteChanged = (sender, args) => { };
    }
}
