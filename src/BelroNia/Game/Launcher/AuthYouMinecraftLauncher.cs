/*
 * Launches Minecraft through an AuthYou2Client executable. It first builds the normal CmlLib
 * process for the instance, but never starts it, and only reads its working directory and argument
 * string. Those two values, together with the AuthYou host, the server id and the session's user
 * id, become the quoted arguments of "ay/AuthYou2Client.exe" under the game's working directory.
 * The returned GameProcess is not started. AuthYouParameters.Serialize writes the values in a
 * fixed order, so the client reads them by position.
 */
using BelroNia.Configs;
using BelroNia.Game.InstanceServer;
using BelroNia.Services;
using BelroNia.Sessions;
using BelroNia.UserSettings;
using System.Diagnostics;
using System.Text;

namespace BelroNia.Game.Launcher
{
    /// <summary>
    /// GameLauncherService matches this name against the requested launcher type.
    /// </summary>
    [GameLauncher("AuthYouMinecraftLauncher")]
    public class AuthYouMinecraftLauncher : IGameLauncher
    {
        private readonly IConfigCollection<AuthYouConfig> _configs;
        private readonly MinecraftSessionService _sessionService;
        private readonly CmlLibMinecraftLauncher _launcher;

        public AuthYouMinecraftLauncher(
            IConfigCollection<AuthYouConfig> configs,
            CmlLibLauncherFactory launcherService, 
            MinecraftSessionService sessionService, 
            IUserSettingService settingService, 
            InstanceMetadataService instanceService)
        {
            _configs = configs;
            _sessionService = sessionService;
            // Builds its own CmlLibMinecraftLauncher from the same injected services instead of
            // resolving the registered one.
            _launcher = new CmlLibMinecraftLauncher(launcherService, sessionService, settingService, instanceService);
        }

        public async Task<GameProcess> CreateProcess(string instanceId)
        {
            var config = _configs.GetRequiredConfig(instanceId);

            var uuid = _sessionService.GetSession().UUID;
            // An empty session UUID stops the launch before any game process is built.
            if (string.IsNullOrEmpty(uuid))
            {
                throw new InvalidOperationException("userId was empty");
            }

            // Guid.Parse accepts the UUID with or without hyphens, and ToString gives the
            // lowercase hyphenated form. For example, "0123ABCD0123ABCD0123ABCD0123ABCD" becomes
            // "0123abcd-0123-abcd-0123-abcd0123abcd". A non-GUID value throws FormatException.
            var userId = Guid.Parse(uuid).ToString();

            var minecraftProcess = await _launcher.CreateProcess(instanceId);

            var authYouParameters = new AuthYouParameters
            {
                BaseDirectory = minecraftProcess.Process.StartInfo.WorkingDirectory, 
                Host = config.Host,
                ServerId = config.ServerId,
                UserId = userId,
                ProcessArguments = minecraftProcess.Process.StartInfo.Arguments
            };

            // The AuthYou client becomes the process that is actually run, in place of the
            // Minecraft process built above.
            var process = new Process
            {
                StartInfo = new()
                {
                    FileName = Path.Combine(minecraftProcess.Process.StartInfo.WorkingDirectory, "ay", "AuthYou2Client.exe"),
                    WorkingDirectory = authYouParameters.BaseDirectory,
                    Arguments = authYouParameters.Serialize(),
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false
                }
            };

            return new(process, instanceId);
        }
    }

    public class AuthYouParameters
    {
        public required string BaseDirectory { get; set; }
        public required string ServerId { get; set; }
        public required string UserId { get; set; }
        public required string Host { get; set; }
        public required string ProcessArguments { get; set; }

        public string Serialize()
        {
            var sb = new StringBuilder();
            // The Minecraft arguments are Base64-encoded from UTF-8, so their spaces and quotes
            // travel as one token. The positional order is: arguments, server id, user id, host,
            // base directory.
            addArgumentToStringBuilder(sb, Convert.ToBase64String(Encoding.UTF8.GetBytes(ProcessArguments ?? "")));
            addArgumentToStringBuilder(sb, ServerId);
            addArgumentToStringBuilder(sb, UserId);
            addArgumentToStringBuilder(sb, Host);
            addArgumentToStringBuilder(sb, BaseDirectory);

            return sb.ToString();
        }

        private void addArgumentToStringBuilder(StringBuilder sb, string value)
        {
            // Each value is wrapped in quotes and followed by a space, so the finished string ends
            // with a trailing space.
            sb.Append($"\"{escapeArgument(value ?? "")}\" ");
        }

        /// <summary>
        /// Backslashes are copied as-is unless they come before a quote. Before a quote, each one
        /// is doubled and one more is added to escape the quote: a\"b becomes a\\\"b (1*2+1 = 3
        /// backslashes).
        /// </summary>
        private static string escapeArgument(string value)
        {
            var sb = new StringBuilder();
            var backslashes = 0;
            foreach (var c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);

                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote added by the caller stays
            // unescaped. For example, C:\dir\ becomes C:\dir\\.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }
    }
}
