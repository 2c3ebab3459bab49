using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
  /// <summary>
  /// The WshShell coclass, so that new WshShell() creates the shell object.
  /// </summary>
  [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
  [ComImport]
  public class WshShellClass
  {
  }
}
