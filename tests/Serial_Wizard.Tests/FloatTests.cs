/*
 * Checks how a 32-bit float is laid out across two 16-bit registers in each byte order, how a
 * register read reply carries such a pair, and that a register holds only 16-bit values. Every
 * byte-order row is a rearrangement of the same four float bytes, and the reply frames are
 * hand-written and compared through the shared Hex helper.
 */
using Serial_Wizard.DataClasses;
using static Serial_Wizard.Tests.SlaveExchangeTests;
using ByteOrder = Serial_Wizard.DataClasses.EndiannnessDataHolder.ByteOrder;

namespace Serial_Wizard.Tests;

public class FloatTests
{
    /// <summary>
    /// Encode and Decode are checked against the same pair, so each row proves both the layout and
    /// the round trip; for 1.0 little-endian, 3F 80 00 00 reversed is 00 00 80 3F, giving 0x0000
    /// and 0x803F.
    /// </summary>
    [Theory]
    // 1.0 is 3F 80 00 00 and 123.456 is 42 F6 E9 79 (A B C D).
    [InlineData(1.0f, ByteOrder.BigEndian, 0x3F80, 0x0000)]
    [InlineData(1.0f, ByteOrder.LittleEndian, 0x0000, 0x803F)]
    [InlineData(1.0f, ByteOrder.MixedEndian, 0x803F, 0x0000)]
    [InlineData(123.456f, ByteOrder.BigEndian, 0x42F6, 0xE979)]
    [InlineData(123.456f, ByteOrder.LittleEndian, 0x79E9, 0xF642)]
    [InlineData(123.456f, ByteOrder.MixedEndian, 0xF642, 0x79E9)]
    public void FloatTravelsAsTwoRegistersInEachByteOrder(float value, ByteOrder order, int first, int second)
    {
        Assert.Equal(((ushort)first, (ushort)second), FloatWireCodec.Encode(value, order));
        Assert.Equal(value, FloatWireCodec.Decode((ushort)first, (ushort)second, order));
    }

    /// <summary>
    /// The registers at 0 and 1 hold 0, yet each expected reply carries the float's bytes, so the
    /// float entry for that pair decides what is sent; only those four bytes and the CRC differ
    /// between rows.
    /// </summary>
    [Theory]
    [InlineData(ByteOrder.BigEndian, "01 03 04 42 F6 E9 79 80 0B")]
    [InlineData(ByteOrder.LittleEndian, "01 03 04 79 E9 F6 42 F5 0A")]
    [InlineData(ByteOrder.MixedEndian, "01 03 04 F6 42 79 E9 8B B1")]
    public void ReadReplyCarriesFloatPairInItsByteOrder(ByteOrder order, string replyHex)
    {
        var reply = RegisterReadResponse.Build(1, 3, 0, 2,
            [new(0, 0, true), new(1, 0, true)], [new(0, 1, 123.456f)], order);

        Assert.Equal(Hex(replyHex), reply);
    }

    [Fact]
    public void FloatRegisterWithoutItsPairIsNotSentRaw()
    {
        // The stored 0x1234 and 0x5678 are not in the expected frame, which is an exception reply
        // with function 0x83 and code 02.
        var reply = RegisterReadResponse.Build(1, 3, 0, 2,
            [new(0, 0x1234, true), new(1, 0x5678, true)], [], ByteOrder.BigEndian);

        Assert.Equal(Hex("01 83 02 C0 F1"), reply);
    }

    [Fact]
    public void RegisterRefusesValueOutsideSixteenBitsAndKeepsItsOwn()
    {
        var register = new UshortRegisterDataHolder { RegisterValue = 65535 };

        // 65535 is accepted as the top of the range, while one above it and one below zero both
        // throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => register.RegisterValue = 65536);
        Assert.Throws<ArgumentOutOfRangeException>(() => register.RegisterValue = -1);
        // A refused set leaves the earlier value in place.
        Assert.Equal(65535, register.RegisterValue);
    }
}
