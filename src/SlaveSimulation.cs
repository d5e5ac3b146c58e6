/*
 * Simulates a Modbus RTU slave. Execute takes a raw request frame and a snapshot of the four data
 * tables. It returns the reply bytes together with the coil and holding register values the
 * request writes. The snapshot itself is never changed, so the caller applies the returned
 * dictionaries. A null Reply means nothing is sent, both for ignored frames and for every
 * broadcast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serial_Wizard.DataClasses;

namespace Serial_Wizard;

internal sealed record SlaveSnapshot(
    IReadOnlyDictionary<ushort, bool> Coils,
    IReadOnlyDictionary<ushort, bool> DiscreteInputs,
    IReadOnlyDictionary<ushort, ushort> Holding,
    IReadOnlyDictionary<ushort, ushort> Inputs);

internal sealed record SlaveTransaction(
    byte[]? Reply,
    IReadOnlyDictionary<ushort, bool> Coils,
    IReadOnlyDictionary<ushort, ushort> Holding)
{
    /// <summary>
    /// Shared result with no reply and no changes, used for frames the slave does not answer at
    /// all.
    /// </summary>
    internal static SlaveTransaction Ignore { get; } = new(null, new Dictionary<ushort, bool>(), new Dictionary<ushort, ushort>());
}

internal static class SlaveRequest
{
    internal static SlaveTransaction Execute(byte unit, ReadOnlySpan<byte> request, SlaveSnapshot state)
    {
        // A bad unit number, an out-of-size frame, a failed CRC check or a frame for another unit
        // gets no reply, not even an exception response.
        if (unit is < 1 or > 247 || request.Length is < 4 or > 256 || !RtuProtocol.ValidCrc(request) || request[0] != unit && request[0] != 0) return SlaveTransaction.Ignore;
        var function = request[1];
        var broadcast = request[0] == 0;
        // Broadcasts (unit 0) may only write.
        if (broadcast && function is not (5 or 6 or 15 or 16)) return SlaveTransaction.Ignore;
        var coils = new Dictionary<ushort, bool>();
        var holding = new Dictionary<ushort, ushort>();
        // Both helpers capture the change dictionaries. Every failure path returns before anything
        // is added, so an exception result carries no changes. Broadcast writes still return their
        // changes, but with no reply.
        SlaveTransaction Fail(byte code) => new(broadcast ? null : RtuProtocol.Exception(unit, function, code), coils, holding);
        SlaveTransaction Reply(byte[] bytes) => new(broadcast ? null : bytes, coils, holding);
        if (function is not (1 or 2 or 3 or 4 or 5 or 6 or 15 or 16)) return Fail(1);
        if (request.Length < 8) return Fail(3);
        var address = RtuProtocol.Word(request, 2);
        var value = RtuProtocol.Word(request, 4);
        if (function is 5 or 6)
        {
            // A single coil write accepts only 0 for off or 0xFF00 for on.
            if (request.Length != 8 || function == 5 && value is not (0 or 0xFF00)) return Fail(3);
            if (function == 5)
            {
                if (!state.Coils.ContainsKey(address)) return Fail(2);
                coils[address] = value == 0xFF00;
            }
            else
            {
                if (!state.Holding.ContainsKey(address)) return Fail(2);
                holding[address] = value;
            }
            return Reply(request.ToArray());
        }
        var count = (int)value;
        // Quantity limits per function code; the default arm covers function 16.
        var limit = function switch { 1 or 2 => 2_000, 3 or 4 => 125, 15 => 1_968, _ => 123 };
        if (count is < 1 || count > limit) return Fail(3);
        // The address is a ushort widened to int, so address 65530 with count 7 gives 65537 and
        // fails with code 2.
        if (address + count > 65_536) return Fail(2);
        if (function is 1 or 2)
        {
            if (request.Length != 8) return Fail(3);
            var source = function == 1 ? state.Coils : state.DiscreteInputs;
            // Bits are packed least significant first. A count of 10 needs 2 data bytes, and bit 9
            // lands in bit 1 of response[4].
            var response = new byte[3 + (count + 7) / 8];
            response[0] = unit;
            response[1] = function;
            response[2] = (byte)(response.Length - 3);
            for (var index = 0; index < count; index++)
            {
                if (!source.TryGetValue((ushort)(address + index), out var bit)) return Fail(2);
                if (bit) response[3 + index / 8] |= (byte)(1 << index % 8);
            }
            return Reply(RtuProtocol.Frame(response));
        }
        if (function is 3 or 4)
        {
            if (request.Length != 8) return Fail(3);
            var source = function == 3 ? state.Holding : state.Inputs;
            return Reply(RegisterReadResponse.Build(unit, function, address, (ushort)count, source.Select(word => new RegisterReadResponse.Register(word.Key, word.Value, false)), Array.Empty<RegisterReadResponse.FloatPair>(), EndiannnessDataHolder.ByteOrder.BigEndian));
        }
        // The expected frame is 7 header bytes, then the data, then 2 CRC bytes, with request[6]
        // holding the byte count. Writing 10 coils needs 2 data bytes and an 11-byte frame.
        var bytes = function == 15 ? (count + 7) / 8 : count * 2;
        if (request.Length != bytes + 9 || request[6] != bytes) return Fail(3);
        // Every target address is checked before any is written, so a missing address leaves no
        // partial change.
        for (var index = 0; index < count; index++) if (function == 15 ? !state.Coils.ContainsKey((ushort)(address + index)) : !state.Holding.ContainsKey((ushort)(address + index))) return Fail(2);
        for (var index = 0; index < count; index++)
        {
            var item = (ushort)(address + index);
            if (function == 15) coils[item] = (request[7 + index / 8] & (1 << index % 8)) != 0; else holding[item] = RtuProtocol.Word(request, 7 + index * 2);
        }
        // The reply echoes the unit, function, address and count.
        return Reply(RtuProtocol.Frame(request.Slice(0, 6).ToArray()));
    }
}
