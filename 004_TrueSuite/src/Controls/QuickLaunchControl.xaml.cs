using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using TrueSuite.Data;
using System.Windows.Threading;

namespace TrueSuite.Controls
{
    /// <summary>
    /// This class defines a custom control container that contains
    /// a shortcut of which we can drop our custom control and does the 
    /// proper logic and data to provide a shortcut.
    /// </summary>
    public partial class QuickLaunchControl : UserControl
    {
        public delegate void FilterChangedEvent(ShortcutKind? newKind);
        public event FilterChangedEvent OnFilterChanged;

        /// <summary>
        /// An API that represents a DLL import that gets the foreground window handle 
        /// </summary>
        /// <returns>a window handle, IntPtr</returns>
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Initialize the QuickLaunchControl with a proper reference
        /// to the main window.
        /// </summary>
        MainWindow _MainWindow;
        public QuickLaunchControl()
        {
            InitializeComponent();
            // Null if the application's main window is not a MainWindow.
            _MainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// A method that returns a boolean value of whether the shortcut item have
        /// identity cards and username. If so, the methods returns true.
        /// </summary>
        /// <param name="item"> A custom ShortcutItem Entity.</param>
        /// <returns>a boolean, either true or false to determine if the item has identity card with username</returns>
        private static bool _ShouldItemShowRevealPassword(ShortcutItem item)
        {
            // Only site-like items qualify. Actions, applications and folders never do, even with
            // an identity card, and an empty default username also rules an item out.
            return (item != null &&
                                item.Kind != ShortcutKind.Action &&
                                item.Kind != ShortcutKind.Application &&
                                item.Kind != ShortcutKind.Folder &&
                                item.HasIdentityCard &&
                                !string.IsNullOrEmpty(item.DefaultUsername));
        }
    }
}
