/*
 * Creates device-code handlers as DeviceCodeDialog instances built through the window manager's
 * Invoke, so the WPF control is constructed on the UI dispatcher thread even when the caller runs
 * on another thread.
 */
using BelroNia.MinecraftSessions;
using BelroNia.UI.Wpf.Dialogs;

namespace BelroNia.UI.Wpf;

public class WpfDialogDeviceCodeHandlerFactory : IDeviceCodeHandlerFactory
{
    private readonly IWindowManager _windowManager;

    public WpfDialogDeviceCodeHandlerFactory(IWindowManager windowManager)
    {
        _windowManager = windowManager;
    }

    public async Task<IDeviceCodeHandler> CreateDeviceCodeHandler()
    {
        return await _windowManager.Invoke(() => new DeviceCodeDialog(_windowManager));
    }
}
