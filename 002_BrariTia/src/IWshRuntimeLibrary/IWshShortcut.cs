/*
 * Declares a COM dispatch interface for a Windows Script Host shortcut object, so that managed
 * code can read and set the shortcut's target, arguments, description, icon, window style and
 * working directory and then write it to disk with Save. The ComImport and TypeIdentifier
 * attributes mark it as an embedded interop type matched by its GUID. Calls are sent by DispId,
 * and strings are marshalled as BStr, so these ids and attributes must stay as declared for each
 * call to reach the right COM member.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport, TypeIdentifier, DefaultMember("FullName"), Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        /// <summary>
        /// FullName is the default member and is read-only, since it declares no setter.
        /// </summary>
        [DispId(0)]
        string FullName
        {
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(0x3e8)]
        string Arguments
        {
            [DispId(0x3e8), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3e8), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(0x3e9)]
        string Description
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(0x3eb)]
        string IconLocation
        {
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(0x3ed)]
        string TargetPath
        {
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// WindowStyle is passed as a plain int with no BStr marshalling, unlike the string
        /// properties.
        /// </summary>
        [DispId(0x3ee)]
        int WindowStyle
        {
            [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        [DispId(0x3ef)]
        string WorkingDirectory
        {
            [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Property changes are not written to the shortcut file until Save is called, so set every
        /// property first.
        /// </summary>
        [DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}
