/*
 * Device-code sign-in hooks. The factory asynchronously creates a handler, Handle receives the
 * MSAL device code result with a token source for cancelling, and Done signals the end.
 */
using Microsoft.Identity.Client;

namespace BelroNia.MinecraftSessions
{
    public interface IDeviceCodeHandlerFactory
    {
        Task<IDeviceCodeHandler> CreateDeviceCodeHandler();
    }

    public interface IDeviceCodeHandler
    {
        void Handle(DeviceCodeResult result, CancellationTokenSource cancellationTokenSource);
        void Done();
    }
}
