/*
 * Provides side-effect-free helpers for Modbus RTU: parsing an address and count entered as text,
 * building and checking CRC-terminated frames, and deciding whether a CRC-valid reply answers a
 * given request.
 */
namespace Serial_Wizard;

/// <summary>Side-effect-free RTU framing and response matching.</summary>
internal static class RtuProtocol
{
    internal static bool TryRange(
        string addressText, string countText, out int address, out int count)
    {
        count = address = 0;
        // Digits only, so signs and spaces fail. The range may end at 65536: address 65535 with
        // count 1 passes, with count 2 fails.
        return addressText.Length > 0 && countText.Length > 0 &&
            addressText.All(char.IsAsciiDigit) && countText.All(char.IsAsciiDigit) &&
            int.TryParse(addressText, out address) && int.TryParse(countText, out count) &&
            address is >= 0 and <= ushort.MaxValue &&
            count is >= 1 and <= ushort.MaxValue + 1 &&
            address + (long)count is >= 0 and <= ushort.MaxValue + 1L;
    }

    internal static ushort Word(ReadOnlySpan<byte> data, int offset) =>
        (ushort)((data[offset] << 8) | data[offset + 1]);

    internal static byte[] Frame(params byte[] payload)
    {
        var frame = new byte[payload.Length + 2];
        payload.CopyTo(frame, 0);
        var crc = Utils.CalculateModbusRTUCRC(payload);
        // The CRC is stored low byte first.
        frame[^2] = (byte)crc;
        frame[^1] = (byte)(crc >> 8);
        return frame;
    }

    internal static bool ValidCrc(ReadOnlySpan<byte> frame) =>
        frame.Length >= 4 &&
        Utils.CalculateModbusRTUCRC(frame[..^2].ToArray()) ==
            ((frame[^2]) | (frame[^1] << 8));

    internal static byte[] Exception(byte unit, byte function, byte code) =>
        Frame(unit, (byte)(function | 0x80), code);

    /// <summary>True when a CRC-valid RTU reply is aimed at this request.</summary>
    internal static bool Matches(ReadOnlySpan<byte> request, ReadOnlySpan<byte> reply)
    {
        if (request.Length < 8 || !ValidCrc(reply) || reply[0] != request[0])
        {
            return false;
        }
        var function = request[1];
        if (reply[1] == (function | 0x80))
        {
            // An exception reply is 5 bytes and must carry one of the listed exception codes.
            return reply.Length == 5 &&
                reply[2] is 1 or 2 or 3 or 4 or 5 or 6 or 8 or 0x0A or 0x0B;
        }
        if (reply[1] != function)
        {
            return false;
        }
        var quantity = Word(request, 4);
        if (function is 1 or 2 or 3 or 4)
        {
            // For functions 1 and 2 the quantity counts bits rounded up to whole bytes, so 10
            // coils give 2 bytes and a 7-byte reply; for 3 and 4, two bytes per register.
            var bytes = function <= 2 ? (quantity + 7) / 8 : quantity * 2;
            return reply.Length == bytes + 5 && reply[2] == bytes;
        }
        // Write replies echo the request's unit, function, address and value or quantity. Any
        // other function never matches.
        return function is 5 or 15 or 6 or 16 &&
            reply.Length == 8 && request[..6].SequenceEqual(reply[..6]);
    }
}
