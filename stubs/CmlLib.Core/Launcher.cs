// Replacement for the unserved CmlLib.Core package: installs a version's files and builds the `java` process that starts it.
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CmlLib.Core.Installers;
using CmlLib.Core.ProcessBuilder;
using CmlLib.Core.Version;

namespace CmlLib.Core;

public readonly record struct ByteProgress(long TotalBytes, long ProgressedBytes);

public class MinecraftPath
{
    public MinecraftPath(string basePath)
    {
        BasePath = Path.GetFullPath(basePath);
    }

    internal string BasePath { get; }

    internal string GetVersionJsonPath(string id) => Path.Combine(BasePath, "versions", id, id + ".json");
    internal string GetVersionJarPath(string id) => Path.Combine(BasePath, "versions", id, id + ".jar");
    internal string GetLibraryPath(string path) => Path.Combine(BasePath, "libraries", path);
    public string GetLogConfigFilePath(string id) => Path.Combine(BasePath, "assets", "log_configs", id);
}

public class MinecraftLauncher
{
    private readonly HttpClient _httpClient;

    public MinecraftLauncher(MinecraftPath path, HttpClient httpClient)
    {
        MinecraftPath = path;
        _httpClient = httpClient;
    }

    public MinecraftPath MinecraftPath { get; }

    /// <summary>
    /// Reads only the version JSON already on disk, so a missing file throws and inheritsFrom is
    /// not resolved; CmlLib can also fetch version metadata from Mojang's manifest and merge parent
    /// versions.
    /// </summary>
    public async Task<MinecraftVersion> GetVersionAsync(string versionId)
    {
        await using var stream = File.OpenRead(MinecraftPath.GetVersionJsonPath(versionId));
        using var json = await JsonDocument.ParseAsync(stream);
        return MinecraftVersion.Parse(json.RootElement);
    }

    /// <summary>
    /// Installs only library artifacts that have a URL, plus the client jar, and skips the asset
    /// files that CmlLib also installs. A file is downloaded again when it is absent or its SHA-1
    /// differs, and a file whose metadata has no SHA-1 counts as valid once it exists.
    /// </summary>
    public async Task InstallAsync(MinecraftVersion version,
        IProgress<InstallerProgressChangedEventArgs>? fileProgress,
        IProgress<ByteProgress>? byteProgress,
        CancellationToken cancellationToken)
    {
        var files = version.Libraries
            .Where(lib => lib.Path != null && lib.Url != null)
            .Select(lib => (File: lib, Path: MinecraftPath.GetLibraryPath(lib.Path!)))
            .ToList();
        if (version.Client?.Url != null)
            files.Add((version.Client, MinecraftPath.GetVersionJarPath(version.Id)));

        var needed = files.Where(file => !isValid(file.Path, file.File)).ToList();
        var totalBytes = needed.Sum(file => file.File.Size);
        long progressedBytes = 0;
        fileProgress?.Report(new InstallerProgressChangedEventArgs(needed.Count, 0));
        byteProgress?.Report(new ByteProgress(totalBytes, 0));

        for (var i = 0; i < needed.Count; i++)
        {
            var (file, path) = needed[i];
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var bytes = await _httpClient.GetByteArrayAsync(file.Url, cancellationToken);
            await File.WriteAllBytesAsync(path, bytes, cancellationToken);

            progressedBytes += bytes.Length;
            byteProgress?.Report(new ByteProgress(Math.Max(totalBytes, progressedBytes), progressedBytes));
            fileProgress?.Report(new InstallerProgressChangedEventArgs(needed.Count, i + 1));
        }
    }

    private static bool isValid(string path, MFileMetadata file)
    {
        if (!File.Exists(path))
            return false;
        if (string.IsNullOrEmpty(file.Sha1))
            return true;
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA1.HashData(stream)).Equals(file.Sha1, StringComparison.OrdinalIgnoreCase);
    }

    public Process BuildProcess(MinecraftVersion version, MLaunchOption option)
    {
        var args = new List<string>();
        if (option.MaximumRamMb > 0)
            args.Add($"-Xmx{option.MaximumRamMb}m");
        if (option.MinimumRamMb > 0)
            args.Add($"-Xms{option.MinimumRamMb}m");
        args.AddRange(option.JvmArgumentOverrides?.SelectMany(arg => arg.Values) ?? []);

        var logFileId = version.Logging?.LogFile?.Id;
        if (!string.IsNullOrEmpty(version.Logging?.Argument) && !string.IsNullOrEmpty(logFileId))
            args.Add(version.Logging.Argument.Replace("${path}", MinecraftPath.GetLogConfigFilePath(logFileId)));

        var classpath = string.Join(Path.PathSeparator, version.Libraries
            .Where(lib => lib.Path != null)
            .Select(lib => MinecraftPath.GetLibraryPath(lib.Path!))
            .Append(MinecraftPath.GetVersionJarPath(version.Id)));
        var session = option.Session;
        var values = new Dictionary<string, string>
        {
            ["${classpath}"] = classpath,
            ["${natives_directory}"] = Path.Combine(MinecraftPath.BasePath, "natives"),
            ["${launcher_name}"] = "minecraft-launcher",
            ["${launcher_version}"] = "2",
            ["${auth_player_name}"] = session?.Username ?? "",
            ["${auth_uuid}"] = session?.UUID ?? "",
            ["${auth_access_token}"] = session?.AccessToken ?? "",
            ["${auth_session}"] = session?.AccessToken ?? "",
            ["${user_type}"] = "msa",
            ["${version_name}"] = version.Id,
            ["${version_type}"] = "release",
            ["${game_directory}"] = MinecraftPath.BasePath,
            ["${assets_root}"] = Path.Combine(MinecraftPath.BasePath, "assets"),
        };

        var jvmArguments = version.JvmArguments.Select(arg => replace(arg, values)).ToList();
        if (!version.JvmArguments.Any(arg => arg.Contains("${classpath}")))
            jvmArguments.AddRange(["-cp", classpath]);
        args.AddRange(jvmArguments);
        args.Add(version.MainClass ?? "");
        args.AddRange(version.GameArguments.Select(arg => replace(arg, values)));

        if (option.ScreenWidth > 0 && option.ScreenHeight > 0)
            args.AddRange(["--width", option.ScreenWidth.ToString(), "--height", option.ScreenHeight.ToString()]);
        if (option.FullScreen)
            args.Add("--fullscreen");
        if (!string.IsNullOrEmpty(option.ServerIp))
        {
            args.AddRange(["--server", option.ServerIp]);
            if (option.ServerPort > 0)
                args.AddRange(["--port", option.ServerPort.ToString()]);
        }

        // Runs whatever java is found on PATH, where CmlLib can use a configured or installed Java
        // path.
        return new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "java",
                WorkingDirectory = MinecraftPath.BasePath,
                Arguments = string.Join(' ', args.Select(quote)),
                UseShellExecute = false
            }
        };
    }

    private static string replace(string arg, Dictionary<string, string> values)
    {
        foreach (var (key, value) in values)
            arg = arg.Replace(key, value);
        return arg;
    }

    private static string quote(string arg)
    {
        if (arg.Length > 0 && !arg.Any(c => char.IsWhiteSpace(c) || c == '"'))
            return arg;
        return "\"" + arg.Replace("\"", "\\\"") + "\"";
    }
}
