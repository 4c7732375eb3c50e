/*
 * Turns a server address into the host and port to connect to, preferring a Minecraft SRV record.
 */
using DnsClient;

namespace BelroNia.Utils;

public static class DnsUtil
{
    // the _minecraft._tcp SRV record, else the address's own host and port
    public static async Task<(string host, int port)> ResolveSRV(string address)
    {
        var items = address.Split(':');
        var host = items[0];
        // An address whose part after the colon is not a number, such as "host:abc", or one with
        // several colons, gets port 25565.
        var port = items.Length == 2 && int.TryParse(items[1], out var p) ? p : 25565;

        try
        {
            var result = await new LookupClient().QueryAsync("_minecraft._tcp." + host, QueryType.SRV);
            var srv = result.Answers.SrvRecords().FirstOrDefault();
            // The target's trailing dot is removed, so "mc.host." becomes "mc.host".
            if (srv != null)
                return (srv.Target.Value.TrimEnd('.'), srv.Port);
        }
        catch (DnsResponseException)
        {
        }

        // Reached when no SRV record exists or the DNS server answers with an error; other
        // exceptions are not caught.
        return (host, port);
    }
}
