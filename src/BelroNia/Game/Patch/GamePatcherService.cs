/*
 * Looks up registered patchers by name and runs a list of them in sequence for one instance. A
 * patcher's name is the TypeName of its GamePatcher attribute, or the class name when it has none.
 * MinecraftLoggerPatcher and MinecraftOptionPatcher carry no attribute, so they are found under
 * their class names.
 */
using System.Reflection;
using BelroNia.Game.InstanceServer;
using FishSyncClient.Progress;

namespace BelroNia.Game.Patch;

[AttributeUsage(AttributeTargets.Class)]
public class GamePatcherAttribute : Attribute
{
    public string TypeName { get; }

    public GamePatcherAttribute(string typeName)
    {
        TypeName = typeName;
    }
}

public class GamePatcherService
{
    private readonly IEnumerable<IGamePatcher> _patchers;

    public GamePatcherService(IEnumerable<IGamePatcher> patchers)
    {
        _patchers = patchers;
    }

    public IGamePatcher? GetGamePatcher(string name)
    {
        // Returns the first patcher, in registration order, whose name matches exactly (ordinal
        // and case-sensitive), or null when none matches.
        return _patchers.FirstOrDefault(patcher => getTypeName(patcher.GetType()) == name);
    }

    public IGamePatcher GetRequiredGamePatcher(string name)
    {
        var patcher = GetGamePatcher(name);
        if (patcher == null)
            throw new KeyNotFoundException(name);

        return patcher;
    }

    private string? getTypeName(Type type)
    {
        var attr = type.GetCustomAttribute<GamePatcherAttribute>();
        return attr?.TypeName ?? type.Name;
    }

    public async Task Patch(
        string instanceId,
        IEnumerable<string> types,
        IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, 
        CancellationToken cancellationToken)
    {
        // Names are resolved lazily inside the loop, so an unknown name throws
        // KeyNotFoundException only after every earlier patcher in the list has already run. For
        // example, ["FishSyncPatcher","Missing"] syncs the files first and then throws.
        var patchers = types.Select(GetRequiredGamePatcher);
        foreach (var patcher in patchers)
            await patcher.Patch(instanceId, messageEvent, progressEvent, cancellationToken);
    }

    public async Task ForcePatch(
        string instanceId,
        IEnumerable<string> types,
        IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent,
        CancellationToken cancellationToken)
    {
        var patchers = types.Select(GetRequiredGamePatcher);
        foreach (var patcher in patchers)
            await patcher.ForcePatch(instanceId, messageEvent, progressEvent, cancellationToken);
    }
}
