/*
 * Class-only attribute that attaches a fixed name to an authentication handler class.
 */
namespace BelroNia.MinecraftSessions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AuthenticationHandlerAttribute : Attribute
    {
        public string Name { get; }

        public AuthenticationHandlerAttribute(string name)
        {
            Name = name;
        }
    }
}
