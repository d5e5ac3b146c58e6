using System.Linq;

namespace Serial_Wizard;

public static class ByteArrayExtensions
{
    /// <summary>
    /// Renders byte data as a space-separated hexadecimal string for log display.
    /// </summary>
    /// <param name="byteArray">The bytes to format; each is rendered as two hex digits.</param>
    /// <returns>The hex representation, with a trailing space.</returns>
    public static string ToHexString(this byte[] byteArray)
    {
        // Each byte becomes two uppercase digits, e.g. {0x01, 0xAB} gives "01 AB "; an empty array
        // gives a single space.
        return string.Join(" ", byteArray.Select(b => b.ToString("X2"))) + " ";
    }
}
