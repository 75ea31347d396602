/*
 * Declares COM interop types for the Windows Script Host shell, used to create shortcuts.
 * CreateShortcut, dispatch ID 1002, returns a late-bound IDispatch object, and IWshShortcut
 * describes its TargetPath property, dispatch ID 1005.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// Imported COM interfaces do not bring base members into their own vtable, so each derived
    /// interface redeclares CreateShortcut with new and the same DispId.
    /// </summary>
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [ComImport()]
    public interface IWshShell3 : IWshShell2, IWshShell
    {
        
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        new object CreateShortcut([In(), MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport()]
    public interface IWshShell
    {
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In(), MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [Guid("24BE5A30-EDFE-11D2-B933-00104B365C9F")]
    [ComImport()]
    public interface IWshShell2 : IWshShell
    {
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        new object CreateShortcut([In(), MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport()]
    [DefaultMember("FullName")]
    public interface IWshShortcut
    {
        
        string TargetPath
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1005)]
            get;
            [DispId(1005)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
