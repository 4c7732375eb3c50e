/*
 * Typed lookup of config entries by Id. GetConfig may return null, while GetRequiredConfig's
 * signature always returns an entry.
 */
namespace BelroNia.Configs;

public interface IConfigCollection<T>
    where T : IConfigCollectionItem
{
    T? GetConfig(string id);
    IEnumerable<string> GetConfigs();
    T? GetFirstMatchedConfig(string pattern);
    T GetRequiredConfig(string id);
}

public interface IConfigCollectionItem
{
    string Id { get; }
}
