using System;
using System.Runtime.InteropServices;

namespace TrueSuite.Data
{
    /// <summary>
    /// The Windows shell link object (CLSID_ShellLink). ShortcutItemList casts it to its
    /// IShellLinkW and IPersistFile interfaces to create, load and resolve .lnk files.
    /// </summary>
    [ComImport]
    [Guid("00021401-0000-0000-C000-000000000046")]
    internal class ShellLink
    {
    }
}
