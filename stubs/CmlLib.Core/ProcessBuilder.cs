// Replacement for the unserved CmlLib.Core package: what the game process is started with.
using System.Text;
using CmlLib.Core.Auth;

namespace CmlLib.Core.ProcessBuilder;

public class MLaunchOption
{
    public MSession? Session { get; set; }
    public int MaximumRamMb { get; set; }
    public int MinimumRamMb { get; set; }
    public int ScreenWidth { get; set; }
    public int ScreenHeight { get; set; }
    public bool FullScreen { get; set; }
    public string? ServerIp { get; set; }
    public int ServerPort { get; set; }
    public IEnumerable<MArgument>? JvmArgumentOverrides { get; set; }
}

public class MArgument
{
    public MArgument(IReadOnlyList<string> values)
    {
        Values = values;
    }

    public IReadOnlyList<string> Values { get; }

    // splits a command line at white space outside double quotes
    public static MArgument FromCommandLine(string commandLine)
    {
        var values = new List<string>();
        var current = new StringBuilder();
        var quoted = false;
        foreach (var c in commandLine)
        {
            if (c == '"')
                quoted = !quoted;
            else if (char.IsWhiteSpace(c) && !quoted)
                flush();
            else
                current.Append(c);
        }
        flush();
        return new MArgument(values);

        void flush()
        {
            if (current.Length > 0)
                values.Add(current.ToString());
            current.Clear();
        }
    }
}
