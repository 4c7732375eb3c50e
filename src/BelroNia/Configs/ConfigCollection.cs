/*
 * Reads a list of T items from the configuration section named by the ConfigCollectionAttribute on
 * T, and looks items up by exact Id, by glob pattern, or as a required entry. The section name is
 * fixed when the instance is built. Every lookup binds the section again through getConfigItems.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace BelroNia.Configs;

public class ConfigCollection<T> : IConfigCollection<T>
    where T : IConfigCollectionItem
{
    private readonly IConfiguration _configuration;
    private readonly string _section;

    public ConfigCollection(IConfiguration config)
    {
        _configuration = config;
        
        // The section is resolved once per instance. A T without the attribute makes construction
        // throw, so a missing section fails when the object is created rather than at the first
        // lookup.
        var section = typeof(T).GetCustomAttribute<ConfigCollectionAttribute>()?.Section;
        if (section == null)
            throw new InvalidOperationException("no section");

        _section = section;
    }

    public T? GetConfig(string id)
    {
        return getConfigItems().FirstOrDefault(item => item.Id == id);
    }

    public IEnumerable<string> GetConfigs()
    {
        return getConfigItems().Select(config => config.Id);
    }

    public T? GetFirstMatchedConfig(string pattern)
    {
        // The stored Ids are parsed as glob patterns and tested against the argument, which is the
        // concrete name. The first item in configuration order whose pattern matches is returned.
        return getConfigItems().FirstOrDefault(item => DotNet.Globbing.Glob.Parse(item.Id).IsMatch(pattern));
    }

    public T GetRequiredConfig(string id)
    {
        var result = GetConfig(id);
        if (result == null)
        {
            throw new KeyNotFoundException(id);
        }

        return result;
    }

    private IEnumerable<T> getConfigItems()
    {
        var items = _configuration
            .GetSection(_section)
            .Get<IEnumerable<T>>();

        // A missing or empty section binds to null. Returning an empty array makes lookups yield
        // null or an empty sequence instead of throwing.
        return items ?? Array.Empty<T>();
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ConfigCollectionAttribute : Attribute
{
    public string Section { get; }

    public ConfigCollectionAttribute(string section)
    {
        Section = section;
    }
}
