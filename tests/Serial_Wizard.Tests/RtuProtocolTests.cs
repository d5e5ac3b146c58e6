/*
 * Checks that a reply is accepted only for the request it answers, and how address and count text
 * become a range.
 */
using static Serial_Wizard.Tests.SlaveExchangeTests;

namespace Serial_Wizard.Tests;

public class RtuProtocolTests
{
    /// <summary>
    /// A normal reply and a legal exception reply match; a wrong unit, too little data or a write
    /// echo with a different value do not.
    /// </summary>
    [Theory]
    [InlineData("11 03 00 6B 00 03 76 87", "11 03 06 02 2B 00 00 00 64 C8 BA", true)]
    [InlineData("11 03 00 6B 00 03 76 87", "11 83 02 C1 34", true)]
    // Exception code 07 is not one that a slave may answer with.
    [InlineData("11 03 00 6B 00 03 76 87", "11 83 07 01 37", false)]
    [InlineData("11 03 00 6B 00 03 76 87", "12 03 06 02 2B 00 00 00 64 DC 4A", false)]
    // Two registers' worth of data for a request of three.
    [InlineData("11 03 00 6B 00 03 76 87", "11 03 04 02 2B 00 00 9A 42", false)]
    [InlineData("11 06 00 01 00 03 9A 9B", "11 06 00 01 00 04 DB 59", false)]
    public void ReplyMatchesOnlyItsRequest(string requestHex, string replyHex, bool matches)
    {
        Assert.Equal(matches, RtuProtocol.Matches(Hex(requestHex), Hex(replyHex)));
    }

    /// <summary>
    /// 65535 with count 1 and 0 with 65536 both end on the last address; one further, a zero count,
    /// a sign, a leading space or an empty count fails.
    /// </summary>
    [Theory]
    [InlineData("65535", "1", true)]
    [InlineData("0", "65536", true)]
    [InlineData("65535", "2", false)]
    [InlineData("0", "0", false)]
    [InlineData("+1", "1", false)]
    [InlineData(" 1", "1", false)]
    [InlineData("1", "", false)]
    public void RangeMayEndAtTheLastAddress(string address, string count, bool valid)
    {
        Assert.Equal(valid, RtuProtocol.TryRange(address, count, out _, out _));
    }
}
