using FenbeRex.ZendaNex.Heplers;
using Xunit;

namespace FenbeRex.Tests
{
    /// <summary>004 string helpers the reboot and remote control prompts build their text with.</summary>
    public class InfrastructureHelpersTests
    {
        [Fact]
        public void ServerPlaceholdersBecomeNumberedFormatItems()
        {
            string szTemplate = "Restart in %X minutes (%x) for %0:s";
            string szConverted = null;
            int iCount = 0;

            // The template holds three placeholders, %X, %x and %0:s. That gives iCount 3 numbered
            // items, so the format call needs three arguments.
            Assert.True(StringManipulation.ConvertMsgAnsiToNetStrings(ref szTemplate, ref szConverted, new[] { "%X", "%x", "%0", "%0:s" }, ref iCount).Success);

            Assert.Equal(3, iCount);
            Assert.Equal("Restart in 5 minutes (5) for 5", string.Format(szConverted, "5", "5", "5"));
        }
    }
}
