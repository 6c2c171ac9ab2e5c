/*
 * Sets up process-wide state for the WPF application. The constructor picks the resource culture
 * from the UI culture and claims a named mutex so that a second copy shuts itself down. It also
 * starts logging, upgrades settings from a previous version, deletes the old settings folders and
 * logs the file version. LoadDefaultTheme attaches the unhandled-exception handler and calls
 * LoadTheme, which rebuilds the merged resource dictionaries, restyles the main window and raises
 * the static style-changed event. The updater helpers read command-line switches and coordinate
 * processes through a second named mutex and a named auto-reset event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Globalization;
using TrueSuite.Util;
using System.Threading;
using System.Diagnostics;

namespace TrueSuite
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Backing field of OnStyleChanged. LoadTheme invokes it directly after a theme switch, and
        /// it stays null while no handler is attached.
        /// </summary>
        private static StyleChangedDelegate OnStyleChanged_;

        /// <summary>
        /// The custom accessors change the handler list without a lock: each builds a new delegate
        /// from the current value and stores it only if the field still holds that value.
        /// </summary>
        public static event StyleChangedDelegate OnStyleChanged
        {
            add
            {
                StyleChangedDelegate styleChangedDelegate = OnStyleChanged_;
                StyleChangedDelegate previous;
                do
                {
                    previous = styleChangedDelegate;
                    StyleChangedDelegate combined = (StyleChangedDelegate)Delegate.Combine(previous, value);
                    // CompareExchange returns the field's value from before the swap. If another
                    // thread changed the field in between, that value differs from previous and
                    // the loop retries with it, so concurrent subscriptions are not lost.
                    styleChangedDelegate = Interlocked.CompareExchange(ref OnStyleChanged_, combined, previous);
                }
                while ((object)styleChangedDelegate != previous);
                return;
            }
            remove
            {
                StyleChangedDelegate styleChangedDelegate = OnStyleChanged_;
                StyleChangedDelegate previous;
                do
                {
                    previous = styleChangedDelegate;
                    // Delegate.Remove returns null when the last handler goes, which puts the
                    // field back to its initial null. Removing a handler that was never added
                    // leaves the list as it was.
                    StyleChangedDelegate remaining = (StyleChangedDelegate)Delegate.Remove(previous, value);
                    styleChangedDelegate = Interlocked.CompareExchange(ref OnStyleChanged_, remaining, previous);
                }
                while ((object)styleChangedDelegate != previous);
                return;
            }
        }

        /// <summary>
        /// Named mutex that every copy of the application opens by the same name; whichever process
        /// owns it is the single running instance.
        /// </summary>
        private static Mutex _mutex;
        /// <summary>
        /// Records whether this process owns _mutex, because ReleaseMutex throws when called by a
        /// thread that does not own it.
        /// </summary>
        private static bool _isMutexAcquired;

        public App()
        {
            // A specific culture is reduced to its parent so resources are picked by language, for
            // example "es-MX" becomes "es"; a neutral culture is used as it is.
            string langString = CultureInfo.CurrentUICulture.IsNeutralCulture
                            ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;

            // Galician, Basque and Catalan users get the Spanish resources; for example "ca-ES"
            // reduces to "ca" above and becomes "es" here.
            if (langString.ToLower() == "gl" ||
                langString.ToLower() == "gl-ES" ||
                langString.ToLower() == "eu" ||
                langString.ToLower() == "eu-ES" ||
                langString.ToLower() == "ca" ||
                langString.ToLower() == "ca-ES")
            {
                langString = "es";
            }
            else if (langString.ToLower() == "pt")
            {
                // Portuguese keeps the full culture name, such as "pt-BR" or "pt-PT", so each
                // regional variant can have its own resources.
                langString = CultureInfo.CurrentUICulture.Name;

            }
            // Sets the culture that the generated resource class uses for every string lookup
            // after this point.
            TrueSuite.Properties.Resources.Culture = new CultureInfo(langString);

            // Init the Single Instance Object
            _mutex = new Mutex(false, "Singleton-TrueSuite5.0-Application");

            // check if this is the only instance
            if (_mutex.WaitOne(50, false) == false)
            {
                // The 50 ms wait failed, so another process holds the mutex. Shutdown is
                // requested, but the rest of the constructor still runs in this process.
                _isMutexAcquired = false;
                Shutdown();
            }
            else
            {
                _isMutexAcquired = true;
            }

            // Logging is set up here, before the LogLine call at the end of the constructor.
            LogFile.Setup();

            // When UpdateRequired is true, Upgrade copies the values from the previous version's
            // settings, and the flag is then set false.
            if (TrueSuite.Properties.Settings.Default.UpdateRequired)
            {
                TrueSuite.Properties.Settings.Default.Upgrade();
                TrueSuite.Properties.Settings.Default.UpdateRequired = false;

                // Handle deleting old directory of user.config files
                System.Configuration.LocalFileSettingsProvider provider = TrueSuite.Properties.Settings.Default.Providers["LocalFileSettingsProvider"] as System.Configuration.LocalFileSettingsProvider;
                // The provider is looked up with "as", so a provider of another type gives null
                // and the folder cleanup is skipped.
                if (provider != null)
                {
                    object propertyValue;
                    // GetPreviousConfigFileName is not public, so it is reached through reflection
                    // on the provider's runtime type. It is called once with true and once with
                    // false, and each resulting path gets the same handling.
                    Type type = provider.GetType();
                    string fileName;

                    // Delete Previous version Configuration file
                    propertyValue = type.InvokeMember("GetPreviousConfigFileName", (System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), null, provider, new Object[] { true });
                    fileName = propertyValue as string;
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        if (File.Exists(fileName))
                        {
                            // Deletes the whole folder that holds the previous file, recursively,
                            // and only when that file exists.
                            Directory.Delete(Path.GetDirectoryName(fileName), true);
                        }
                    }

                    // Delete Previous version version user.config file
                    propertyValue = type.InvokeMember("GetPreviousConfigFileName", (System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), null, provider, new Object[] { false });
                    fileName = propertyValue as string;
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        if (File.Exists(fileName))
                        {
                            Directory.Delete(Path.GetDirectoryName(fileName), true);
                        }
                    }
                }
            }

            // Turns on Windows Forms visual styles, which affects the System.Windows.Forms message
            // boxes shown by the unhandled-exception handler.
            System.Windows.Forms.Application.EnableVisualStyles();

            // FileVersion is read from the executable's version resource, which is not necessarily
            // the same as the assembly version.
            var fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, String.Format("TrueSuite(Version: {0}) is  Starting...", fileInfo.FileVersion));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "OnExit enter");

            // An exception from releasing the mutex is swallowed so that base.OnExit and the exit
            // logging still run.
            try
            {
                if (_isMutexAcquired)
                {
                    _mutex.ReleaseMutex();
                }
            }
            catch (Exception)
            {
            }

            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, " base.OnExit");
            base.OnExit(e);
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, " base.OnExit done.");
        }

        /// <summary>
        /// Attaches the process-wide unhandled-exception handler. An empty CurrentTheme setting
        /// falls back to DefaultTheme, though LoadTheme replaces whatever name it is given.
        /// </summary>
        internal void LoadDefaultTheme()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            if (string.IsNullOrEmpty(TrueSuite.Properties.Settings.Default.CurrentTheme))
            {
                LoadTheme(TrueSuite.Properties.Settings.Default.DefaultTheme);
            }
            else
            {
                LoadTheme(TrueSuite.Properties.Settings.Default.CurrentTheme);
            }
        }

        /// <summary>
        /// Logs the exception and shows its message and stack trace. The finally block calls
        /// Shutdown whether or not the message box succeeds.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if(e.ExceptionObject is System.Exception)
                {
                    System.Exception ex = e.ExceptionObject as System.Exception;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Fatal, "TrueSuite", "UnhandledException occurred", e.ExceptionObject as Exception);
                    string langString = CultureInfo.CurrentUICulture.IsNeutralCulture
                                ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                    // Arabic and Hebrew UI languages get a right-aligned, right-to-left message
                    // box; all other languages get the default layout.
                    if(langString == "ar" || langString == "he")
                    {
                        {
                            // The message box title comes from AppPEFullName when
                            // IsBiometriclessVersion is set, otherwise from AppFullName.
                            if(TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                            {
                                System.Windows.Forms.MessageBox.Show("We're sorry for the inconvienence, but a critical application error was encountered. Please retry what you were doing, and if the problem persists contact technical support" + Environment.NewLine + Environment.NewLine + " More information: " + ex.Message + ex.StackTrace, TrueSuite.Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1, (System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading));
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("We're sorry for the inconvienence, but a critical application error was encountered. Please retry what you were doing, and if the problem persists contact technical support" + Environment.NewLine + Environment.NewLine + " More information: " + ex.Message + ex.StackTrace, TrueSuite.Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1, (System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading));
                            }
                        }
                    }
                    else
                    {
                        if(TrueSuite.Properties.Settings.Default.IsBiometriclessVersion)
                        {
                            System.Windows.Forms.MessageBox.Show("We're sorry for the inconvienence, but a critical application error was encountered. Please retry what you were doing, and if the problem persists contact technical support" + Environment.NewLine + Environment.NewLine + " More information: " + ex.Message + ex.StackTrace, TrueSuite.Properties.Settings.Default.AppPEFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("We're sorry for the inconvienence, but a critical application error was encountered. Please retry what you were doing, and if the problem persists contact technical support" + Environment.NewLine + Environment.NewLine + " More information: " + ex.Message + ex.StackTrace, TrueSuite.Properties.Settings.Default.AppFullName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                    }
                }
                else
                {
                    // A thrown object that is not an Exception is only logged, and no dialog is
                    // shown.
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Fatal, "TrueSuite", "UnhandledException occurred");
                }
            }
            finally
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Returns true only if the theme dictionary was found next to the executable and loaded.
        /// On a missing file or a load failure only the default dictionary remains, and the method
        /// returns false.
        /// </summary>
        internal bool LoadTheme(string themeName)
        {
            bool isDarkTheme = false;

            // Force IXVEVO theme by default
            themeName = "IXVEVO";

            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            // Load new theme after clearing existing one

            // Step 1 - Clear the Resource Dictionaries

            // remove all the Merged Dictionaries
            Resources.MergedDictionaries.Clear();

            // Step 2 - load Default theme since theme XAMLs
            // may not contain all the resources that the theme requires
            Uri defaultTheme = new Uri("\\Themes\\Default.xaml", UriKind.Relative);
            // The default dictionary goes in first. WPF searches later merged dictionaries first,
            // so the theme added after it overrides only the keys it defines, and every other key
            // falls back to the default.
            Resources.MergedDictionaries.Add(LoadComponent(defaultTheme) as ResourceDictionary);

            //check if we should load input theme
            if (!string.IsNullOrEmpty(themeName))
            {
                // check if theme assembly exists beside the application
                if (File.Exists(Path.Combine(Path.GetDirectoryName(currentAssembly.Location), string.Format("{0}.Theme.dll", themeName))))
                {
                    // load theme
                    Uri theme = new Uri(string.Format("{0}.Theme;;;component\\Theme.xaml",themeName), UriKind.Relative);
                    // Load errors are swallowed, so a broken theme assembly leaves the application
                    // running on the default resources.
                    try
                     {
                         ResourceDictionary xaml = LoadComponent(theme) as ResourceDictionary;
                         Resources.MergedDictionaries.Add(xaml);
                         isDarkTheme = true;
                     }
                     catch (Exception)
                     {
                     }
                }
            }

            //Update the window theme
            Style windowStyle = System.Windows.Application.Current.FindResource(typeof(WindowBase)) as Style;
            // Requires Current.MainWindow to be set. FindResource throws if no style keyed by the
            // WindowBase type exists in either dictionary.
            System.Windows.Application.Current.MainWindow.Style = windowStyle;

            // Handlers run after the window has been restyled, so they see the new resources.
            if (OnStyleChanged_ != null)
            {
                OnStyleChanged_();
            }
            return isDarkTheme;
        }
        public delegate void StyleChangedDelegate();

        #region Updater
        // The updater's screen (Dialogs.Updates) runs in CheckUpdate.exe, started by
        // MainWindow.CheckSoftwareUpdate with "Scheduled" or by the updater itself, elevated, with
        // "Elevated". Only one updater window may be visible at a time: the one holding this mutex.
        private const string VisibleMutexName = "Singleton-TrueSuite5.0-UpdaterVisible";
        /// <summary>
        /// Name of a kernel event that the elevated updater sets once its window is up.
        /// </summary>
        private const string ElevatedAvatarEventName = "TrueSuite5.0-UpdaterElevatedVisible";
        private static Mutex _visibleMutex;
        private static bool _isVisibleMutexAcquired;

        /// <summary>
        /// Matches a switch by case-insensitive prefix after trimming quotes, so "\"scheduled:x\""
        /// counts as Scheduled. Element 0, the program path, is checked as well.
        /// </summary>
        private static bool HasArgument(string name)
        {
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg.Trim('"').StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        internal bool isScheduledInvoking()
        {
            return HasArgument("Scheduled");
        }

        internal bool isIpcInvoking()
        {
            return HasArgument("Ipc");
        }

        internal bool isElevatedInvoking()
        {
            return HasArgument("Elevated");
        }

        /// <summary>
        /// Checks the current process token. Without elevation under UAC, the filtered token
        /// reports false even for a member of Administrators.
        /// </summary>
        internal bool isAdmin()
        {
            System.Security.Principal.WindowsPrincipal principal =
                new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// True when this updater now owns the visible window (or already did).
        /// </summary>
        internal bool AcquireVisibleMutex()
        {
            // Repeated calls from an owner return true without waiting again, so the mutex is
            // never acquired recursively.
            if (_isVisibleMutexAcquired)
                return true;
            if (_visibleMutex == null)
                _visibleMutex = new Mutex(false, VisibleMutexName);
            try
            {
                // A zero timeout tries once without blocking and returns false if another updater
                // holds the mutex.
                _isVisibleMutexAcquired = _visibleMutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // AbandonedMutexException means the previous owner exited without releasing the
                // mutex; ownership passes to this thread.
                _isVisibleMutexAcquired = true;
            }
            return _isVisibleMutexAcquired;
        }

        internal void ReleaseVisibleMutex()
        {
            // ReleaseMutex has to run on the thread that acquired the mutex. Clearing the flag
            // lets AcquireVisibleMutex try again later.
            if (_isVisibleMutexAcquired)
            {
                _visibleMutex.ReleaseMutex();
                _isVisibleMutexAcquired = false;
            }
        }

        /// <summary>
        /// Waits until the elevated updater says its window is up, or the time runs out.
        /// </summary>
        internal bool waitForVisibleElevatedAvatar(int milliseconds)
        {
            // Creates or opens the named event. The kernel object exists only while some handle to
            // it is open, so a Set made when no process holds a handle is not kept.
            using (EventWaitHandle visible = new EventWaitHandle(false, EventResetMode.AutoReset, ElevatedAvatarEventName))
            {
                // Returns false on timeout. Because the event is auto-reset, one successful wait
                // consumes the signal.
                return visible.WaitOne(milliseconds, false);
            }
        }

        internal void notifyElevatedAvatarVisible()
        {
            // Setting the auto-reset event releases one waiting thread and then resets the event
            // to unsignaled.
            using (EventWaitHandle visible = new EventWaitHandle(false, EventResetMode.AutoReset, ElevatedAvatarEventName))
            {
                visible.Set();
            }
        }
        #endregion
    }
}
