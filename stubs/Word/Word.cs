// Stand-in for the Word interop assembly (Microsoft.Office.Interop.Word), which is not served here.
// Word itself is a host program and is not rebuilt: these are the types and members the template
// editor uses, declared as IDispatch interfaces, so that on a machine with Word each call reaches
// the Word object by its member name.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdWindowState
    {
        wdWindowStateNormal = 0,
        wdWindowStateMaximize = 1,
        wdWindowStateMinimize = 2
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        Documents Documents { get; }
        Window ActiveWindow { get; }
        bool Visible { get; set; }
        void Activate();
        void Quit();
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Documents
    {
        Document Open(object FileName);
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Document
    {
        Window ActiveWindow { get; }
        void Save();
        void Close();
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Window
    {
        Pane ActivePane { get; }
        int Hwnd { get; }
        WdWindowState WindowState { get; set; }
        int Left { get; set; }
        int Top { get; set; }
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Pane
    {
        View View { get; }
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface View
    {
        Zoom Zoom { get; }
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Zoom
    {
        int Percentage { get; set; }
    }
}
