using Xunit;
namespace Stokes.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.Equal(-101325, Calc.Pvacuum); }
    }
}
