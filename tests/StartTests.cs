using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
    public class StartTests
    {
        [Fact]
        public void KeyStateCombinesBits()
        {
            Assert.Equal(KeyState.Control | KeyState.Left, KeyState.ControlLeft);
        }
    }
}
