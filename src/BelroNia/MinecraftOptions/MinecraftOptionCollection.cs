/*
 * Holds the lines of an options file in order, reading each as a key and value split at the first
 * colon. Lines without a colon are kept and act as a key with no value. Lookups and updates match
 * keys exactly and act only on the first matching line.
 */
using System.Collections;

namespace BelroNia.MinecraftOptions;

public class MinecraftOptionCollection : IEnumerable<string>
{
    private readonly List<string> _lines = new();

    public void Add(string line)
    {
        _lines.Add(line);
    }

    public void AddKeyValue(string key, string value)
    {
        Add(createLine(key, value));
    }

    public int FindIndexByKey(string key)
    {
        for (var i = 0; i < _lines.Count; i++)
            if (getKeyValue(_lines[i]).Key == key)
                return i;

        return -1;
    }

    public string? FindLineByKey(string key)
    {
        return _lines
            .Where(line => getKeyValue(line).Key == key)
            .FirstOrDefault();
    }

    public string? FindValueByKey(string key)
    {
        return _lines
            .Select(getKeyValue)
            .Where(kv => kv.Key == key)
            .Select(kv => kv.Value)
            .FirstOrDefault();
    }


    public void AddOrUpdate(string key, string value)
    {
        var line = FindIndexByKey(key);
        if (line == -1)
        {
            AddKeyValue(key, value);
            return;
        }

        // Only the first matching line is replaced; later duplicates stay as they are.
        _lines[line] = createLine(key, value);
    }

    /// <summary>
    /// "lang:en_us" gives ("lang", "en_us"), "a:b:c" gives ("a", "b:c"), "a:" gives ("a", "") and
    /// "a" gives ("a", null). Spaces are not trimmed.
    /// </summary>
    private KeyValuePair<string, string?> getKeyValue(string line)
    {
        var i = line.IndexOf(':');
        if (i == -1) return new KeyValuePair<string, string?>(line, null);

        if (i == line.Length - 1) return new KeyValuePair<string, string?>(line.Substring(0, i), "");

        var key = line.Substring(0, i);
        var value = line.Substring(i + 1);
        return new KeyValuePair<string, string?>(key, value);
    }

    /// <summary>
    /// The inverse of getKeyValue: a null value writes the bare key, and an empty value writes
    /// "key:".
    /// </summary>
    private string createLine(string key, string? value)
    {
        if (value == null)
            return key;

        if (value == "")
            return key + ":";
        return key + ":" + value;
    }

    public IEnumerator<string> GetEnumerator()
    {
        return _lines.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
