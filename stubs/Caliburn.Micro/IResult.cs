// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
using System;

namespace Caliburn.Micro
{
    public interface IResult
    {
        void Execute(ActionExecutionContext context);

        event EventHandler<ResultCompletionEventArgs> Completed;
    }

    public class ResultCompletionEventArgs : EventArgs
    {
        public Exception Error;

        public bool WasCancelled;
    }
}
