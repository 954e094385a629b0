/*
 * Wraps a plain Action as a Caliburn.Micro IResult: Execute runs the action synchronously and then
 * raises Completed with default arguments, so a coroutine moves straight on.
 */
using System;
using Caliburn.Micro;

namespace brataVia.Features.Main
{
    public class ExecuteAction : IResult
    {
        readonly Action innerAction;

        public ExecuteAction(Action perform)
        {
            innerAction = perform;
        }

        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

        public void Execute(ActionExecutionContext context)
        {
            innerAction();

            Completed(this, new ResultCompletionEventArgs());
         }
    }
}
