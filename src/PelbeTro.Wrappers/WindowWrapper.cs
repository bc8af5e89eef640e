/*
 * Wraps a raw window handle as an IWin32Window for WinForms APIs that expect one.
 */
namespace PelbeTro.Wrappers;

public class WindowWrapper : System.Windows.Forms.IWin32Window
{
    private nint _hwnd;

    public WindowWrapper(nint handle)
    {
        _hwnd = handle;
    }

    public nint Handle => _hwnd;
}
