namespace Serial_Wizard.Tests;

/// <summary>
/// The slave answering a master: a request as the master dialogs build it crosses the slave's
/// receiver in two reads, the slave executes it on its tables, and the reply crosses the master's
/// receiver and matches the request. Frames are written out by hand (CRC low byte first).
/// </summary>
public class SlaveExchangeTests
{
    internal static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

    // Unit 0x11: coils 0, 19-28, 172 and 65535, discrete inputs 196-198, holding 1, 2 and 107-109,
    // input 8.
    internal static SlaveSnapshot Tables() => new(
        new Dictionary<ushort, bool> { [0] = false, [65535] = false, [19] = true, [20] = false, [21] = true, [22] = true, [23] = false, [24] = false, [25] = false, [26] = false, [27] = true, [28] = true, [172] = false },
        new Dictionary<ushort, bool> { [196] = true, [197] = true, [198] = false },
        new Dictionary<ushort, ushort> { [1] = 0, [2] = 0, [107] = 0x022B, [108] = 0, [109] = 0x0064 },
        new Dictionary<ushort, ushort> { [8] = 0x000A });

    internal static string Writes(SlaveTransaction transaction) => string.Join(" ",
        transaction.Coils.OrderBy(write => write.Key).Select(write => $"C{write.Key}={(write.Value ? 1 : 0)}")
            .Concat(transaction.Holding.OrderBy(write => write.Key).Select(write => $"H{write.Key}={write.Value}")));

    [Theory]
    // Read coils 19-28: bits packed least significant first.
    [InlineData("11 01 00 13 00 0A 4F 58", "11 01 02 0D 03 3C AE", "")]
    [InlineData("11 02 00 C4 00 03 7B 66", "11 02 01 03 E5 49", "")]
    [InlineData("11 03 00 6B 00 03 76 87", "11 03 06 02 2B 00 00 00 64 C8 BA", "")]
    [InlineData("11 04 00 08 00 01 B2 98", "11 04 02 00 0A F8 F4", "")]
    // Single writes are echoed whole.
    [InlineData("11 05 00 AC FF 00 4E 8B", "11 05 00 AC FF 00 4E 8B", "C172=1")]
    [InlineData("11 06 00 01 00 03 9A 9B", "11 06 00 01 00 03 9A 9B", "H1=3")]
    // Multiple writes echo the first six bytes with a new CRC.
    [InlineData("11 0F 00 13 00 0A 02 CD 01 BF 0B", "11 0F 00 13 00 0A 26 99", "C19=1 C20=0 C21=1 C22=1 C23=0 C24=0 C25=1 C26=1 C27=1 C28=0")]
    [InlineData("11 10 00 01 00 02 04 00 0A 01 02 C6 F0", "11 10 00 01 00 02 12 98", "H1=10 H2=258")]
    public void SlaveAnswersTheMastersRequest(string requestHex, string replyHex, string writes)
    {
        var request = Hex(requestHex);
        var slaveSide = new RtuReceiver(requests: true);
        Assert.Empty(slaveSide.Observe(request.AsSpan(0, 3), 0, 40));
        var frame = Assert.Single(slaveSide.Observe(request.AsSpan(3), 1, 40));

        var transaction = SlaveRequest.Execute(0x11, frame, Tables());

        var reply = Assert.Single(new RtuReceiver(requests: false).Observe(transaction.Reply, 2, 40));
        Assert.Equal(Hex(replyHex), reply);
        Assert.True(RtuProtocol.Matches(request, reply));
        Assert.Equal(writes, Writes(transaction));
    }
}
