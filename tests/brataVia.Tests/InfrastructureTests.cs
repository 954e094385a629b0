using System.Threading;
using System.Threading.Tasks;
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

            Task.Run(() => property.Value = 1);

            Assert.True(Rig.Until(() => ranOn != null));
            Assert.Same(Thread.CurrentThread, ranOn);
        }
    }
}
