/*
 * Base for views that keep the Module passed to their constructor, exposed read-only as
 * CurrentModule.
 */
using brataVia.Model;

namespace brataVia.Infrastructure
{
    public abstract class AbstractDataViewBase
    {
        protected AbstractDataViewBase(Module module)
        {
            CurrentModule = module;
        }

        public Module CurrentModule { get; private set; }
    }
}
