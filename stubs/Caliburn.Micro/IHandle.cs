// Stands in for Caliburn.Micro 1.x, which no package registry here serves.
namespace Caliburn.Micro
{
    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }
}
