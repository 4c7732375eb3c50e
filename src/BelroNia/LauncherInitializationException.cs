/*
 * Exception carrying the message for a launcher start-up failure, such as an already running copy.
 */
namespace BelroNia;

public class LauncherInitializationException : Exception
{
    public LauncherInitializationException(string message) : base(message)
    {
    }
}
