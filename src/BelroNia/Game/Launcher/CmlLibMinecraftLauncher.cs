/*
 * Builds a Minecraft process with CmlLib without starting it. It reads the instance's metadata,
 * the current session and the user settings, and resolves the start version through an
 * instance-specific launcher. It then fills an MLaunchOption with memory limits, screen settings,
 * an optional quick-join server and optional JVM arguments.
 */
using BelroNia.Configs;
using BelroNia.Game.InstanceServer;
using BelroNia.Services;
using BelroNia.Sessions;
using BelroNia.UserSettings;
using BelroNia.Utils;

namespace BelroNia.Game.Launcher
{
    [GameLauncher("CmlLibMinecraftLauncher")]
    public class CmlLibMinecraftLauncher : IGameLauncher
    {
        private readonly CmlLibLauncherFactory _launcherService;
        private readonly MinecraftSessionService _sessionService;
        private readonly IUserSettingService _settingService;
        private readonly InstanceMetadataService _instanceService;

        public CmlLibMinecraftLauncher(
            CmlLibLauncherFactory launcherService, 
            MinecraftSessionService sessionService, 
            IUserSettingService settingService,
            InstanceMetadataService instanceService)
        {
            _launcherService = launcherService;
            _sessionService = sessionService;
            _settingService = settingService;
            _instanceService = instanceService;
        }

        public async Task<GameProcess> CreateProcess(string instanceId)
        {
            // Throws KeyNotFoundException when no metadata provider knows the instance.
            var server = await _instanceService.GetMetadata(instanceId) ?? throw new KeyNotFoundException(instanceId);
            var session = _sessionService.GetSession();
            var setting = _settingService.Value;
            var launcher = _launcherService.GetLauncher(instanceId);
            var startVersion = server.StartVersion;
            var quickMultiply = server.QuickMultiplayerServer;
            // The start version comes only from the metadata, and without it no version can be
            // resolved.
            if (string.IsNullOrEmpty(startVersion))
            {
                throw new InvalidOperationException("startVersion was empty");
            }

            var version = _launcherService.OverrideLogger(instanceId, await launcher.GetVersionAsync(startVersion));
            var launchOption = new CmlLib.Core.ProcessBuilder.MLaunchOption()
            {
                Session = session,
                MaximumRamMb = setting.Xmx,
                MinimumRamMb = setting.Xms,
                ScreenWidth = setting.ScreenWidth,
                ScreenHeight = setting.ScreenHeight,
                FullScreen = setting.Fullscreen
            };

            // Quick join needs both the user setting and a server address in the metadata;
            // otherwise ServerIp and ServerPort stay unset.
            if (setting.UseQuickMultiplay && !string.IsNullOrEmpty(quickMultiply))
            {
                if (server.EnableSRVResolving)
                {
                    // For SRV-enabled servers, the host and port come from a DNS SRV lookup of the
                    // configured name, not from the string itself.
                    var (host, port) = await DnsUtil.ResolveSRV(quickMultiply);
                    launchOption.ServerIp = host;
                    launchOption.ServerPort = port;
                }
                else
                {
                    var (host, port) = splitQuickMultiply(quickMultiply);
                    launchOption.ServerIp = host;
                    launchOption.ServerPort = port;
                }
            }

            if (!string.IsNullOrWhiteSpace(setting.JVMArguments))
            {
                // The user's JVM argument string is parsed as one command line and passed as the
                // override list.
                launchOption.JvmArgumentOverrides = [CmlLib.Core.ProcessBuilder.MArgument.FromCommandLine(setting.JVMArguments)];
            }

            // The caller starts the process later through GameProcess.Start.
            return new(launcher.BuildProcess(version, launchOption), instanceId);
        }

        /// <summary>
        /// Splits "host:port": "host:25570" gives (host, 25570). "host" or "host:abc" falls back to
        /// port 25565. Input with more than one colon, such as "a:b:c", gives ("a", 25565).
        /// </summary>
        private (string host, int port) splitQuickMultiply(string input)
        {
            var items = input.Split(':');
            if (items.Length == 2 && int.TryParse(items[1], out var port))
                return (items[0], port);
            else
                return (items[0], 25565);
        }
    }
}
