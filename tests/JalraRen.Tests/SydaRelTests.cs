/*
 * Calls the static ValidationText.IsValidText with sample text for each TextInputType and checks
 * which partial or complete entries it lets through.
 */
using SydaRel;
using Xunit;
using static SydaRel.ValidationText;

namespace JalraRen.Tests
{
    // Only ValidationText runs here: the rest of SydaRel (controls, converters) needs the WPF runtime.
    public class SydaRelTests
    {
        [Fact]
        public void ValidationText_AcceptsPartialEntriesAndRejectsWrongText()
        {
            // A lone minus, a bare 0x prefix and an empty Uint field all pass as unfinished
            // entries. 12,5 passes as a Double, with a comma as the decimal mark.
            Assert.True(IsValidText("-", TextInputType.Double));
            Assert.True(IsValidText("12,5", TextInputType.Double));
            Assert.True(IsValidText("0x", TextInputType.Hex));
            Assert.True(IsValidText("", TextInputType.Uint));
            Assert.True(IsValidText("any ~ text", TextInputType.Text));

            // A minus sign is refused once the type excludes negative values.
            Assert.False(IsValidText("-1", TextInputType.PositiveDouble));
            Assert.False(IsValidText("1.5", TextInputType.Int));
            Assert.False(IsValidText("0x1G", TextInputType.Hex));
        }

        [Fact]
        public void ValidationText_ByteRange()
        {
            Assert.True(IsValidText("255", TextInputType.Byte));
            Assert.False(IsValidText("256", TextInputType.Byte));
            // Byte text is stricter: leading zeros and an empty field are refused, and 256 is one
            // past the largest byte.
            Assert.False(IsValidText("007", TextInputType.Byte));
            Assert.False(IsValidText("", TextInputType.Byte));
        }
    }
}
