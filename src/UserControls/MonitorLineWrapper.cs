/*
 * Splits text into lines whose width, as reported by the caller's `measure` function, stays within
 * `width`. The text is split into tokens for line breaks, whitespace runs and words. Whitespace is
 * held as a pending gap and written only between two words on the same line, so a wrapped line
 * never starts with spaces. A word wider than the limit is split at text-element boundaries,
 * except that a two-character hex token is always kept whole.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;

namespace Serial_Wizard.UserControls;

public static class MonitorLineWrapper
{
    public static IReadOnlyList<string> Wrap(string text, double width, Func<string, double> measure)
    {
        var lines = new List<string>();
        var line = new StringBuilder();
        string gap = "";

        void Flush()
        {
            lines.Add(line.ToString());
            line.Clear();
            gap = "";
        }

        // Matches, in order, CRLF, a lone CR or LF, a run of whitespace other than line breaks, or
        // a run of non-whitespace.
        foreach (Match match in Regex.Matches(text, @"\r\n|\r|\n|[^\S\r\n]+|[^\s]+"))
        {
            string value = match.Value;

            if (value is "\r\n" or "\r" or "\n")
            {
                Flush();
                continue;
            }

            if (value.All(char.IsWhiteSpace))
            {
                gap += value;
                continue;
            }

            // Wraps before the word if the gap and the word would overflow the current line.
            if (line.Length > 0 && measure(line + gap + value) > width)
            {
                Flush();
            }

            // A two-digit hex byte such as "3F" is never split, even if it is wider than the
            // limit.
            if (measure(value) <= width ||
                value.Length == 2 && value.All(char.IsAsciiHexDigit))
            {
                if (line.Length > 0)
                {
                    line.Append(gap);
                }

                line.Append(value);
                gap = "";
                continue;
            }

            // Splitting by text element keeps surrogate pairs and combining marks together on one
            // line.
            var elements = StringInfo.GetTextElementEnumerator(value);
            while (elements.MoveNext())
            {
                string element = elements.GetTextElement();
                if (line.Length > 0 && measure(line + element) > width)
                {
                    Flush();
                }

                line.Append(element);
            }

            gap = "";
        }

        // Empty text still yields one empty line. A trailing newline adds no extra empty line,
        // because the line was already flushed.
        if (line.Length > 0 || lines.Count == 0)
        {
            Flush();
        }

        return lines;
    }
}
