using System.Buffers.Binary;
using Serial_Wizard.DataClasses;

namespace Serial_Wizard;

/// <summary>IEEE 754 float ↔ two holding registers (Modbus wire order).</summary>
internal static class FloatWireCodec
{
    /// <summary>Encodes a float into (first register, second register) for Modbus write.</summary>
    internal static (ushort first, ushort second) Encode(
        float value, EndiannnessDataHolder.ByteOrder order)
    {
        // Bits are shifted with >>> so b0 holds the sign and exponent byte, whatever the sign.
        int bits = BitConverter.SingleToInt32Bits(value);
        byte b0 = (byte)(bits >>> 24), b1 = (byte)(bits >>> 16);
        byte b2 = (byte)(bits >>> 8), b3 = (byte)bits;
        return order switch
        {
            // ABCD: b0-b1-b2-b3 (standard big endian)
            EndiannnessDataHolder.ByteOrder.BigEndian => (Pack(b0, b1), Pack(b2, b3)),
            // DCBA: b3-b2-b1-b0 full byte reversal
            EndiannnessDataHolder.ByteOrder.LittleEndian => (Pack(b3, b2), Pack(b1, b0)),
            // BADC: byte swap within each register, register order unchanged
            EndiannnessDataHolder.ByteOrder.MixedEndian => (Pack(b1, b0), Pack(b3, b2)),
            _ => throw new ArgumentOutOfRangeException(nameof(order))
        };
    }

    /// <summary>Decodes two holding/input registers into a float.</summary>
    internal static float Decode(
        ushort first, ushort second, EndiannnessDataHolder.ByteOrder order) => order switch
    {
        EndiannnessDataHolder.ByteOrder.BigEndian => BitConverter.Int32BitsToSingle(
            (first << 16) | second),
        // DCBA wire bytes: swap the registers and the bytes within each
        EndiannnessDataHolder.ByteOrder.LittleEndian => BitConverter.Int32BitsToSingle(
            ((int)Swap(second) << 16) | Swap(first)),
        // BADC wire bytes: byte-swap each register independently
        EndiannnessDataHolder.ByteOrder.MixedEndian => BitConverter.Int32BitsToSingle(
            ((int)Swap(first) << 16) | Swap(second)),
        _ => throw new ArgumentOutOfRangeException(nameof(order))
    };

    private static ushort Pack(byte high, byte low) => (ushort)((high << 8) | low);

    private static ushort Swap(ushort value) =>
        (ushort)((value >> 8) | (value << 8));
}
