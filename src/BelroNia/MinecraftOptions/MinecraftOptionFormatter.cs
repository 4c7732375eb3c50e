using System.Text;
using System.Text.RegularExpressions;

namespace BelroNia.MinecraftOptions;

/// <summary>
/// Converts option values between text and strings, ints and string arrays, where arrays use a
/// bracketed, quoted, comma-separated form.
/// </summary>
public static class MinecraftOptionFormatter
{
    public static string FormatStringArray(IEnumerable<string> strings)
    {
        var sb = new StringBuilder();
        sb.Append('[');

        foreach (var str in strings)
        {
            sb.Append('\"');
            sb.Append(str);
            sb.Append('\"');
            sb.Append(',');
        }

        // A length of 1 means only "[" was written, so empty input gives "[]". Otherwise the
        // trailing comma becomes "]", so a and b give ["a","b"].
        if (sb.Length == 1)
            sb.Append(']');
        else
            sb[sb.Length - 1] = ']';

        return sb.ToString();
    }

    public static string FormatString(string value)
    {
        // Only values that contain a space are quoted.
        if (value.Contains(' '))
            return "\"" + value + "\"";

        return value;
    }

    public static string FormatInt(int value)
    {
        return value.ToString();
    }


    /// <summary>
    /// Splits at commas followed by an even number of quotes, then trims spaces and quotes from
    /// each item, so ["a,b", "c"] gives a,b and c.
    /// </summary>
    public static IEnumerable<string> ParseStringArray(string value)
    {
        value = value.Trim();
        if (value.Length < 2 || value.First() != '[' || value.Last() != ']')
            throw new FormatException("value is not a valid array");

        if (value == "[]") return Array.Empty<string>();
        // a comma inside a quoted item is part of the item
        return Regex.Split(value.Substring(1, value.Length - 2), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)")
            .Select(item => item.Trim().Trim('\"'));
    }

    public static string ParseString(string value)
    {
        return value.Trim().Trim('\"');
    }

    public static int ParseInt(string value)
    {
        // int.Parse throws FormatException or OverflowException on bad input.
        return int.Parse(value.Trim());
    }
}
