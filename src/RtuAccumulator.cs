/*
 * Splits a serial byte stream into Modbus RTU frames. RtuAccumulator works out each frame's length
 * from its function code, or from a byte-count field, using request rules or reply rules depending
 * on the constructor flag. RtuReceiver feeds it chunks and, once empty reads have gone on for the
 * idle time, flushes whatever is left as one frame of unknown length.
 */
namespace Serial_Wizard;

/// <summary>Reconstructs Modbus RTU Application Data Units from pipe reads.</summary>
internal sealed class RtuAccumulator(bool requests)
{
    private readonly List<byte> bytes = new();
    private bool discardUntilBoundary;

    /// <summary>
    /// Counts one extra while discarding, so the receiver still sees pending data, runs its idle
    /// timer and clears the discard state.
    /// </summary>
    internal int Count => bytes.Count + (discardUntilBoundary ? 1 : 0);

    internal void Clear()
    {
        bytes.Clear();
        discardUntilBoundary = false;
    }

    /// <summary>Finishes an unknown-length response after a read cycle goes silent.</summary>
    internal byte[]? FinishUnknown()
    {
        // Four bytes is the shortest frame (unit, function, two CRC bytes); the bytes are returned
        // without a CRC check, and nothing is returned while discarding.
        var complete = !discardUntilBoundary && bytes.Count >= 4 ? bytes.ToArray() : null;
        Clear();
        return complete;
    }

    internal IReadOnlyList<byte[]> Append(ReadOnlySpan<byte> chunk)
    {
        var frames = new List<byte[]>();
        foreach (byte value in chunk)
        {
            if (discardUntilBoundary)
            {
                continue;
            }
            bytes.Add(value);
            if (bytes.Count < 2)
            {
                continue;
            }
            int function = bytes[1];
            int expected;
            if (requests)
            {
                // Functions 1 to 6 are 8 bytes; 15 and 16 are 9 plus the byte count at index 6, so
                // writing 2 registers (count 4) gives 13. Zero means not yet known; -1 means
                // unknown function, which waits for silence.
                expected = function is >= 1 and <= 6 ? 8 :
                    function is 15 or 16 ? bytes.Count >= 7 ? 9 + bytes[6] : 0 : -1;
            }
            else
            {
                // Exceptions are 5 bytes, write echoes 8, and reads 5 plus the byte count at index
                // 2, so 2 registers (count 4) give 9.
                expected = (function & 0x80) != 0 ? 5 :
                    function is 5 or 6 or 15 or 16 ? 8 :
                    function is 1 or 2 or 3 or 4 ? bytes.Count >= 3 ? 5 + bytes[2] : 0 : -1;
            }
            // A valid-looking header in corrupted stream data must not be
            // allowed to starve the receiver: abandon the frame after
            // 264 bytes and discard until a new read boundary.
            if (bytes.Count > 264)
            {
                bytes.Clear();
                discardUntilBoundary = true;
            }
            else if (expected > 0 && bytes.Count == expected)
            {
                // Bytes after a completed frame start the next one, so one chunk can yield several
                // frames.
                frames.Add(bytes.ToArray());
                bytes.Clear();
            }
        }
        return frames;
    }
}

/// <summary>Turns read bursts into ADUs after a necessary guard interval.</summary>
internal sealed class RtuReceiver(bool requests)
{
    private readonly RtuAccumulator accumulator = new(requests);
    private long? emptySince;

    internal void Clear()
    {
        accumulator.Clear();
        emptySince = null;
    }

    /// <summary>
    /// The idle timeout fires only if the caller keeps passing empty chunks. With idle 5 and the
    /// first empty read at 100, nothing happens at 104, and at 105 the leftover bytes are flushed.
    /// </summary>
    internal IReadOnlyList<byte[]> Observe(
        ReadOnlySpan<byte> chunk, long monotonicMilliseconds, int idleMilliseconds)
    {
        if (!chunk.IsEmpty)
        {
            emptySince = null;
            return accumulator.Append(chunk);
        }
        if (accumulator.Count == 0)
        {
            emptySince = null;
            return Array.Empty<byte[]>();
        }
        emptySince ??= monotonicMilliseconds;
        if (monotonicMilliseconds - emptySince < idleMilliseconds)
        {
            return Array.Empty<byte[]>();
        }
        var frame = accumulator.FinishUnknown();
        emptySince = null;
        return frame is null ? Array.Empty<byte[]>() : [frame];
    }
}
