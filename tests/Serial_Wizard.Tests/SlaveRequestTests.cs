using static Serial_Wizard.Tests.SlaveExchangeTests;

namespace Serial_Wizard.Tests;

public class SlaveRequestTests
{
    [Theory]
    // 01: a function the slave does not serve.
    [InlineData("11 07 4C 22", "11 87 01 83 F5")]
    // 02: an address missing from the table, and a range that runs past 65535 (the table holds
    // coils 65535 and 0, which a wrapping range would read).
    [InlineData("11 03 00 70 00 01 87 41", "11 83 02 C1 34")]
    [InlineData("11 01 FF FF 00 02 BF 7F", "11 81 02 C0 54")]
    // 03: a count of zero, a single-coil value other than 0000 or FF00, and a byte count that
    // disagrees with the register count.
    [InlineData("11 03 00 6B 00 00 36 86", "11 83 03 00 F4")]
    [InlineData("11 05 00 AC 12 34 02 0C", "11 85 03 03 54")]
    [InlineData("11 10 00 01 00 02 03 00 0A 01 43 B3", "11 90 03 0D C4")]
    // A multiple write whose second register is missing writes nothing, not even the first.
    [InlineData("11 10 00 02 00 02 04 00 01 00 02 F6 B7", "11 90 02 CC 04")]
    public void BadRequestGetsExceptionAndChangesNothing(string requestHex, string replyHex)
    {
        var transaction = SlaveRequest.Execute(0x11, Hex(requestHex), Tables());

        Assert.Equal(Hex(replyHex), transaction.Reply);
        Assert.Equal("", Writes(transaction));
    }

    [Theory]
    // A broadcast read, a frame for unit 0x12 and a frame with a bad CRC.
    [InlineData("00 03 00 6B 00 01 F4 07")]
    [InlineData("12 03 00 6B 00 01 F7 75")]
    [InlineData("11 03 00 6B 00 03 76 88")]
    public void FrameNotForThisSlaveIsIgnored(string requestHex)
    {
        Assert.Same(SlaveTransaction.Ignore, SlaveRequest.Execute(0x11, Hex(requestHex), Tables()));
    }

    [Fact]
    public void BroadcastWriteIsAppliedWithoutReply()
    {
        var transaction = SlaveRequest.Execute(0x11, Hex("00 06 00 01 00 07 98 19"), Tables());

        Assert.Null(transaction.Reply);
        Assert.Equal("H1=7", Writes(transaction));
    }
}
