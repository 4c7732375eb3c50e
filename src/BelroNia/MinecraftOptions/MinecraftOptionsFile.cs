/*
 * Reads an options stream line by line into a MinecraftOptionCollection and writes a collection
 * back one line at a time, using UTF-8 without a byte order mark. Disposing the reader or writer
 * also closes the given stream.
 */
using System.Text;

namespace BelroNia.MinecraftOptions;

public class MinecraftOptionsFile
{
    private static readonly Encoding defaultEncoding = new UTF8Encoding(false);

    public static async Task<MinecraftOptionCollection> Read(Stream stream)
    {
        var collection = new MinecraftOptionCollection();

        using var sr = new StreamReader(stream, defaultEncoding);
        while (true)
        {
            var line = await sr.ReadLineAsync();
            if (line == null)
                break;
            collection.Add(line);
        }

        return collection;
    }

    public static async Task Write(Stream stream, MinecraftOptionCollection collection)
    {
        using var sw = new StreamWriter(stream, defaultEncoding);

        foreach (var line in collection) await sw.WriteLineAsync(line);
    }
}
