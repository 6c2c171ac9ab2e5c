/*
 * Content categories count up from 0 to 7, while Application, Action and Folder take fixed values
 * 100, 1000 and 1001.
 */
using System;

namespace TrueSuite.Data
{
    public enum ShortcutKind : uint
    {
        Personal,
        Games,
        NewsMedia,
        Finance,
        ServiceProvider,
        Shopping,
        Social,
        VeriSignVIP,
        Application = 100,
        Action = 1000,
        Folder = 1001
    };
}
