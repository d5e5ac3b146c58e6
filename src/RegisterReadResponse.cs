/*
 * Builds the bytes a slave returns for a function 3 or 4 read, or a Modbus exception frame when
 * the request cannot be served. Registers inside the requested window are collected, each register
 * flagged as float takes its word from an encoded float pair, and the words are written high byte
 * first, followed by the CRC. One byte order applies to every pair.
 */
namespace Serial_Wizard;

/// <summary>Builds a slave's one Holding (0x03) or Input (0x04) read reply.</summary>
internal static class RegisterReadResponse
{
    /// <summary>
    /// When IsFloat is set, Value is ignored and the word comes from a float pair.
    /// </summary>
    internal readonly record struct Register(int Address, ushort Value, bool IsFloat = false);

    /// <summary>
    /// A multi-register float projection.
    /// </summary>
    internal readonly record struct FloatPair(
        int FirstAddress, int SecondAddress, float Value);

    internal static byte[] Build(
        byte unitAddress,
        byte functionCode,
        ushort startAddress,
        ushort count,
        IEnumerable<Register> registers,
        IEnumerable<FloatPair> floats,
        Serial_Wizard.DataClasses.EndiannnessDataHolder.ByteOrder byteOrder)
    {
        // Other function codes throw rather than produce an exception reply.
        if (functionCode is not (3 or 4))
        {
            throw new ArgumentOutOfRangeException(nameof(functionCode));
        }
        // 125 registers keep the byte count (250) within its single byte; exception code 3 is
        // returned.
        if (count is 0 or > 125)
        {
            return Exception(unitAddress, functionCode, 3);
        }
        var end = startAddress + (int)count;
        // For example, start 65530 with count 10 ends at 65540, past the register space, so
        // exception code 2 is returned.
        if (end > 65_536)
        {
            return Exception(unitAddress, functionCode, 2);
        }
        var wanted = new Dictionary<int, Register>();
        foreach (var register in registers)
        {
            if (register.Address >= startAddress &&
                register.Address < end &&
                !wanted.TryAdd(register.Address, register))
            {
                return Exception(unitAddress, functionCode, 2);
            }
        }

        // Fewer matching registers than requested means a gap in the window.
        if (wanted.Count != count)
        {
            return Exception(unitAddress, functionCode, 2);
        }
        var projected = new Dictionary<int, ushort>();
        // A pair with only one half inside the window contributes only that half's word; two pairs
        // claiming the same address give exception 2.
        foreach (var pair in floats)
        {
            bool first = wanted.TryGetValue(pair.FirstAddress, out var firstRegister) && firstRegister.IsFloat;
            bool second = wanted.TryGetValue(pair.SecondAddress, out var secondRegister) && secondRegister.IsFloat;
            if (!first && !second)
            {
                continue;
            }
            var (firstWord, secondWord) = FloatWireCodec.Encode(pair.Value, byteOrder);
            if (first && !projected.TryAdd(pair.FirstAddress, firstWord) ||
                second && !projected.TryAdd(pair.SecondAddress, secondWord))
            {
                return Exception(unitAddress, functionCode, 2);
            }
        }

        var reply = new List<byte>(5 + (int)count * 2){ unitAddress, functionCode, (byte)(count * 2) };
        for (int address = startAddress; address < end; address++)
        {
            var register = wanted[address];
            var value = register.Value;
            // A float register that no pair covered cannot be answered.
            if (register.IsFloat && !projected.TryGetValue(address, out value))
            {
                return Exception(unitAddress, functionCode, 2);
            }
            reply.Add((byte)(value >> 8));
            reply.Add((byte)value);
        }
        return WithCrc(reply);
    }

    private static byte[] Exception(byte unitAddress, byte functionCode, byte exceptionCode) =>
        WithCrc(new(){ unitAddress, (byte)(functionCode | 0x80), exceptionCode });

    /// <summary>
    /// The CRC is appended low byte first.
    /// </summary>
    private static byte[] WithCrc(List<byte> reply)
    {
        var crc = Utils.CalculateModbusRTUCRC(reply.ToArray());
        reply.Add((byte)crc);
        reply.Add((byte)(crc >> 8));
        return reply.ToArray();
    }
}
