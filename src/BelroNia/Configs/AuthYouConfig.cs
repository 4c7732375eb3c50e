/*
 * Entry of the AuthYou config collection, holding a host and a server id.
 */
namespace BelroNia.Configs;

[ConfigCollection("AuthYou")]
public class AuthYouConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string Host { get; set; } = "";
    public string ServerId { get; set; } = "";
}
