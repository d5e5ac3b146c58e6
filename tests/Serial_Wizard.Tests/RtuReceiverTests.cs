using static Serial_Wizard.Tests.SlaveExchangeTests;

namespace Serial_Wizard.Tests;

public class RtuReceiverTests
{
    [Fact]
    public void TwoRepliesInOneReadAreTwoFrames()
    {
        var echo = "11 05 00 AC FF 00 4E 8B";
        var read = "11 03 06 02 2B 00 00 00 64 C8 BA";

        var frames = new RtuReceiver(requests: false).Observe(Hex(echo + " " + read), 0, 40);

        Assert.Equal([Hex(echo), Hex(read)], frames);
    }

    [Fact]
    public void FrameOfUnknownLengthEndsOnlyAfterTheIdleGapThatNewDataRestarts()
    {
        var frame = Hex("11 2B 0E 01 00 B1 B4");
        var receiver = new RtuReceiver(requests: true);

        Assert.Empty(receiver.Observe(frame.AsSpan(0, 4), 0, 40));
        Assert.Empty(receiver.Observe([], 10, 40));
        Assert.Empty(receiver.Observe([], 45, 40));
        // The rest arrives before the gap is complete, so the gap counts again from the next
        // empty read.
        Assert.Empty(receiver.Observe(frame.AsSpan(4), 46, 40));
        Assert.Empty(receiver.Observe([], 50, 40));
        Assert.Empty(receiver.Observe([], 89, 40));
        Assert.Equal(frame, Assert.Single(receiver.Observe([], 90, 40)));
    }

    [Fact]
    public void OverlongFrameIsDiscardedUntilTheNextBoundary()
    {
        var receiver = new RtuReceiver(requests: false);
        var reply = Hex("11 05 00 AC FF 00 4E 8B");
        // A function that never completes by length, longer than any RTU frame, followed at once
        // by a valid reply that the discarding swallows too.
        var junk = new byte[300];
        junk[0] = 0x11;
        junk[1] = 0x41;

        Assert.Empty(receiver.Observe([.. junk, .. reply], 0, 40));
        Assert.Empty(receiver.Observe([], 1, 40));
        Assert.Empty(receiver.Observe([], 41, 40));
        Assert.Equal(reply, Assert.Single(receiver.Observe(reply, 42, 40)));
    }
}
