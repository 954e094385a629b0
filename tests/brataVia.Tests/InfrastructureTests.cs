using System.Threading;
using brataVia.Infrastructure;
using Xunit;

namespace brataVia.Tests
{
    public class InfrastructureTests
    {
        [Fact]
        public void AViewValueSetOnAnotherThreadRunsItsActionOnTheThreadThatMadeIt()
        {
            Thread ranOn = null;
            var property = new ViewProperty<int>(() => ranOn = Thread.CurrentThread);

            // Not a pool thread: under Mono a cross-thread Invoke never returns to its caller.
            new Thread(() => property.Value = 1) { IsBackground = true }.Start();

            // The action ran on the test thread while it waited here, so Rig.Until must keep that
            // thread dispatching.
            Assert.True(Rig.Until(() => ranOn != null));
            Assert.Same(Thread.CurrentThread, ranOn);
        }
    }
}
