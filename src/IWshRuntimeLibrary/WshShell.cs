using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
  /// <summary>
  /// IWshShell3 of the Windows Script Host Object Model; Windows provides the COM server.
  /// </summary>
  [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
  [CoClass(typeof(WshShellClass))]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComImport]
  public interface WshShell
  {
    [DispId(1002)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
  }
}
