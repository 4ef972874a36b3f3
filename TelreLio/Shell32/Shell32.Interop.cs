#pragma warning disable 1591

namespace Shell32
{
    /// <summary>
    /// The CoClass attribute lets "new Shell()" create the COM class whose Guid ShellClass carries
    /// and return it as this interface.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [global::System.Runtime.InteropServices.CoClass(typeof(ShellClass))]
    public interface Shell
    {
        /// <summary>
        /// On a ComImport interface each member takes the next slot in declaration order, so this
        /// member keeps NameSpace at the slot the COM object expects; the other _VtblGap members do
        /// the same for the members after them, and the shown code never calls any of them.
        /// </summary>
        void _VtblGap1_2();

        /// <summary>
        /// Takes a path as a variant; UnZip calls it for both the target directory and the zip
        /// file.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        [global::System.Runtime.InteropServices.DispId(0x60020002)]
        Folder NameSpace([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct), global::System.Runtime.InteropServices.In] object vDir);
    }

    [global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.Guid("13709620-C279-11CE-A49E-444553540000")]
    public class ShellClass
    {
    }

    /// <summary>
    /// TypeIdentifier matches this interface to the COM type by its Guid, and DefaultMember makes
    /// Title the default member.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    [global::System.Reflection.DefaultMember("Title")]
    public interface Folder
    {
        [global::System.Runtime.InteropServices.DispId(0)]
        string Title
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0)]
            get;
        }

        void _VtblGap1_3();

        /// <summary>
        /// UnZip enumerates the entries returned here for the archive path.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        [global::System.Runtime.InteropServices.DispId(0x60020004)]
        FolderItems Items();

        void _VtblGap2_3();

        /// <summary>
        /// Copies one item into this folder; vOptions is passed through unchanged as the shell's
        /// option flags.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(0x60020008)]
        void CopyHere([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct), global::System.Runtime.InteropServices.In] object vItem, [global::System.Runtime.InteropServices.Optional, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct), global::System.Runtime.InteropServices.In] object vOptions);
    }

    /// <summary>
    /// Extending IEnumerable lets foreach walk the entries; DispId -4 is the standard COM
    /// enumerator id.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.TypeIdentifier, global::System.Runtime.InteropServices.Guid("744129E0-CBE5-11CE-8350-444553540000")]
    public interface FolderItems : global::System.Collections.IEnumerable
    {
        void _VtblGap1_4();

        #region Methods from System.Collections.IEnumerable

        // no MarshalAs: the runtime marshals the COM IEnumVARIANT as an IEnumerator by itself (EnumeratorToEnumVariantMarshaler is not public on .NET 10)
        [global::System.Runtime.InteropServices.DispId(-4)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new global::System.Collections.IEnumerator GetEnumerator();
        #endregion
    }
}

#pragma warning restore 1591
