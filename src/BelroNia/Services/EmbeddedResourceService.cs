/*
 * Opens manifest resource streams from one assembly by key. GetResource returns null for an
 * unknown key, and the caller must dispose the returned stream.
 */
using System.Reflection;

namespace BelroNia.Services;

public class EmbeddedResourceService
{
    private readonly Assembly _assembly;

    public EmbeddedResourceService(Assembly assembly)
    {
        _assembly = assembly;
    }

    public Stream? GetResource(string key)
    {
        return _assembly.GetManifestResourceStream(key);
    }
}
