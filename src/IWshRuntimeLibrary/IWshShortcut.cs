/*
 * Declares the Windows Script Host shortcut object for COM interop, called late-bound through
 * IDispatch, with each member tied to a fixed dispatch id. Callers set TargetPath, Description and
 * IconLocation and then call Save to write the shortcut file at FullName. TypeIdentifier marks it
 * as an embedded, type-equivalent interop type.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
  [TypeIdentifier]
  [DefaultMember("FullName")]
  [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComImport]
  public interface IWshShortcut
  {
    /// <summary>
    /// Read-only: the shortcut's path is fixed when the object is created, and it is the
    /// interface's default member.
    /// </summary>
    [DispId(0)]
    string FullName
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [DispId(1001)]
    string Description
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)]
      [param: In, MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1003)]
    string IconLocation
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)]
      [param: In, MarshalAs(UnmanagedType.BStr)]
      set;
    }

    [DispId(1005)]
    string TargetPath
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)]
      [param: In, MarshalAs(UnmanagedType.BStr)]
      set;
    }

    /// <summary>
    /// Property changes reach the file only when this is called.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2001)]
    void Save();
  }
}
