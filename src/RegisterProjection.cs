/*
 * Lets a user mark pairs of adjacent holding registers as floats while the raw registers stay
 * editable one by one, and keeps the two views in step. Reserve checks a selection and creates the
 * pairs, flagging each register IsFloat. Snapshot builds the address-to-word map for a write,
 * encoding each pair's editor value into its two words. Apply runs Snapshot, overlays the written
 * words, stores them on the registers and decodes only the pairs touched by the write. Decode
 * recomputes every float from the raw register values.
 */
using Serial_Wizard.DataClasses;
using Serial_Wizard.UserControls;

namespace Serial_Wizard;

/// <summary>Float projections whose underlying holding registers are also rendered one by one.</summary>
internal static class RegisterProjection
{
    /// <summary>Reserves an even, address-ordered run of holding registers as float pairs.</summary>
    internal static FloatDataView[]? Reserve(
        IEnumerable<HoldingRegisterItemView> selected,
        EndiannnessDataHolder.ByteOrder order)
    {
        // Sorting by address makes each even index the lower register of its pair, whatever order
        // the selection came in.
        var registers = selected
            .OrderBy(register => register.data.DataAddress)
            .ToArray();
        // Any already-float register would end up in two pairs, and an odd count would leave one
        // register without a partner.
        if (registers.Length == 0 ||
            registers.Length % 2 != 0 ||
            registers.Any(register => register.data.IsFloat))
        {
            return null;
        }

        // Adjacency is checked only inside each pair, so 10, 11, 20, 21 is accepted as two
        // separate floats.
        for (int index = 0; index < registers.Length; index += 2)
        {
            if (registers[index].data.DataAddress + 1 !=
                registers[index + 1].data.DataAddress)
            {
                return null;
            }
        }

        var pairs = new List<FloatDataView>();
        for (int index = 0; index < registers.Length; index += 2)
        {
            pairs.Add(new(
                registers[index].data,
                registers[index + 1].data,
                registers[index],
                registers[index + 1],
                order));
        }

        // Flags are set only after every check has passed, so a rejected selection leaves no
        // register marked as float.
        foreach (var register in registers)
        {
            register.data.IsFloat = true;
        }

        return [.. pairs];
    }

    /// <summary>Snapshots holding registers, then projects float pairs over their bytes.</summary>
    internal static Dictionary<ushort, ushort> Snapshot(
        IEnumerable<HoldingRegisterItemView> registers,
        IEnumerable<FloatDataView> floats)
    {
        // The checked cast throws on an address above 65535, and ToDictionary throws on two
        // registers with the same address.
        var sources = registers.ToDictionary(
            register => checked((ushort)register.data.DataAddress),
            register => register.data);
        var words = sources.ToDictionary(
            register => register.Key,
            register => (ushort)register.Value.RegisterValue);
        var projected = new HashSet<ushort>();

        // A pair is projected only when it points at the very register objects in this collection
        // and both are still flagged float; any other pair is skipped. For big endian, 1.0f (bits
        // 0x3F800000) becomes 0x3F80 and 0x0000.
        foreach (var pair in floats)
        {
            var first = pair.data.Register1;
            var second = pair.data.Register2;
            if (first is null || second is null ||
                !sources.TryGetValue(checked((ushort)first.DataAddress), out var sourceFirst) ||
                !sources.TryGetValue(checked((ushort)second.DataAddress), out var sourceSecond) ||
                !ReferenceEquals(first, sourceFirst) ||
                !ReferenceEquals(second, sourceSecond) ||
                !first.IsFloat ||
                !second.IsFloat)
            {
                continue;
            }

            (words[checked((ushort)pair.data.Register1.DataAddress)],
                words[checked((ushort)pair.data.Register2.DataAddress)]) =
                FloatWireCodec.Encode(pair.data.FloatValue, pair.data.CurrentEndianness);
            projected.Add(checked((ushort)first.DataAddress));
            projected.Add(checked((ushort)second.DataAddress));
        }

        // A float-flagged register that no valid pair covered is dropped, so its stale raw value
        // is not written.
        foreach (var register in sources)
        {
            if (register.Value.IsFloat && !projected.Contains(register.Key))
            {
                words.Remove(register.Key);
            }
        }

        return words;
    }

    /// <summary>
    /// Applies a successful write and decodes only pairs whose bytes changed.
    /// Other float values keep their current editor text.
    /// </summary>
    internal static void Apply(
        IEnumerable<HoldingRegisterItemView> registers,
        IEnumerable<FloatDataView> floats,
        IReadOnlyDictionary<ushort, ushort> changes)
    {
        var active = registers.Select(register => register.data).ToHashSet();
        var pairs = floats
            .Where(pair => active.Contains(pair.data.Register1) &&
                active.Contains(pair.data.Register2) &&
                pair.data.Register1.IsFloat && pair.data.Register2.IsFloat)
            .ToArray();
        // Holds the editor's float values encoded as words, which supply the half of a pair that
        // the write did not change.
        var bytes = Snapshot(registers, pairs);
        foreach (var change in changes)
        {
            bytes[change.Key] = change.Value;
        }

        foreach (var register in registers)
        {
            if (changes.TryGetValue(checked((ushort)register.data.DataAddress), out var value))
            {
                register.data.RegisterValue = value;
            }
        }

        // The condition reads as: skip if either address is missing, or if neither address was
        // written. If only address 10 of a 10/11 pair changed, register 11 takes the word encoded
        // from the current float, and the float is decoded from new word 10 plus that word.
        foreach (var pair in pairs)
        {
            var first = pair.data.Register1;
            var second = pair.data.Register2;
            if (!bytes.ContainsKey(checked((ushort)first.DataAddress)) ||
                !bytes.ContainsKey(checked((ushort)second.DataAddress)) ||
                !changes.ContainsKey(checked((ushort)first.DataAddress)) &&
                !changes.ContainsKey(checked((ushort)second.DataAddress)))
            {
                continue;
            }

            first.RegisterValue = bytes[checked((ushort)first.DataAddress)];
            second.RegisterValue = bytes[checked((ushort)second.DataAddress)];
            pair.data.FloatValue = FloatWireCodec.Decode(
                (ushort)first.RegisterValue,
                (ushort)second.RegisterValue,
                pair.data.CurrentEndianness);
        }
    }

    /// <summary>Decodes without forcing a holding-register UI readback.</summary>
    internal static void Decode(IEnumerable<FloatDataView> pairs)
    {
        // Pairs are not checked for null registers or the IsFloat flag here.
        foreach (var pair in pairs)
        {
            pair.data.FloatValue = FloatWireCodec.Decode(
                (ushort)pair.data.Register1.RegisterValue,
                (ushort)pair.data.Register2.RegisterValue,
                pair.data.CurrentEndianness);
        }
    }
}
