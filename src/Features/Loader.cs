/*
 * Caliburn.Micro coroutine result built by Show and Hide. Execute raises Completed synchronously,
 * so the coroutine continues at once.
 */
using System;
using Caliburn.Micro;

namespace brataVia.Features
{
    public class Loader : IResult
    {
        readonly string message;
        readonly bool hide;

        public Loader(string message)
        {
            this.message = message;
        }

        public Loader(bool hide)
        {
            this.hide = hide;
        }

        public void Execute(ActionExecutionContext context)
        {
            Completed(this, new ResultCompletionEventArgs());
        }

        public static IResult Show(string message = null)
        {
            return new Loader(message);
        }

        public static IResult Hide()
        {
            return new Loader(true);
        }

        /// <summary>
        /// Starting with an empty delegate lets Completed be raised without a null check.
        /// </summary>
        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };
    }
}
