using System;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TrueSuite.Data;
using TrueSuite.Dialogs;
using System.Windows.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using TrueSuite.Util;
using Microsoft.Win32;

namespace TrueSuite.Controls.QuickLaunch
{
    /// <summary>
    /// This class defines a custom control UserControl that displays
    /// a quick launch enrollment for the user to be able to add an application as a quick launch item.
    /// The operation is two-fold in such a way that the user can also initiate the enrollment via left or right index
    /// and locate the application to add. The MessageButton is an overridden action called when adding an
    /// MicroSoft Windows Application to the list.
    /// </summary>
    public partial class QuickLaunchEnrollment : UserControl
    {
        /// <summary>
        /// Method to set the visibility of a UI Element to collapsed
        /// </summary>
        /// <param name="element">A UIElement</param>
        private delegate void SetCollapsedDelegate(UIElement element);

        public delegate void FilterChangedEvent(ShortcutKind? newKind);
        public event FilterChangedEvent OnFilterChanged;

        public delegate void ButtonClickedEvent(System.Windows.Controls.Button button);
        public event ButtonClickedEvent OnButtonClickedEvent;

        MainWindow _MainWindow;
        /// <summary>
        /// The constructor to initialize the main window.
        /// </summary>
        public QuickLaunchEnrollment()
        {
            InitializeComponent();
            _MainWindow = Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// This event adds quicklaunch items to a window ShortcutItem entity.
        /// </summary>
        /// <param name="sender">The UI Button sending an event</param>
        /// <param name="e">Arguments passed along during the Click event.</param>
        private void _AddItems_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Multiselect = false;
            fileDialog.Filter = "Executable Files(*.exe)|*.exe";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            FlowDirection originalFlow = Application.Current.MainWindow.FlowDirection;
            // A specific culture is reduced to its neutral parent, e.g. "ar-SA" becomes "ar", so
            // both forms match below.
            string cultureCode = CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.Name : CultureInfo.CurrentUICulture.Parent.Name;
                    // For Arabic and Hebrew, the main window is flipped to right-to-left while the
                    // dialog it owns is open. The original direction is restored on both the OK
                    // and cancel paths.
                    if (cultureCode == "ar" || cultureCode == "he")
                        {
                         Application.Current.MainWindow.FlowDirection = FlowDirection.RightToLeft;
            }
            // WindowWrapper supplies the WPF main window as the owner of this Windows Forms
            // dialog.
            if (fileDialog.ShowDialog(new WindowWrapper(Application.Current.MainWindow)) == System.Windows.Forms.DialogResult.OK)
            {
                Application.Current.MainWindow.FlowDirection = originalFlow;
                string newFile = ShortcutItemList.CreateShortcutLnk(fileDialog.FileName);
                // If the .lnk could not be created, nothing is registered or added.
                if (string.IsNullOrEmpty(newFile)) { return; }

                string temp = Path.GetFileNameWithoutExtension(fileDialog.FileName);
                ShortcutItem item = new ShortcutItem();
                item.Title = temp;
                item.Uri = new Uri(newFile);
                item.Kind = ShortcutKind.Application;
                // The flags are OR-ed in, so bits already on the new item are kept.
                item.MacroFinger |= _MainWindow.TrueAPI.MacroFinger(item.UriString);
                item.ThumbnailPath = Path.GetDirectoryName(newFile);
                item.ThumbnailFileName = Path.GetFileName(newFile);

                // Each added program gets a fresh GUID, so adding the same exe twice gives two
                // distinct items.
                item.UniqueID = Guid.NewGuid().ToString();

                // The item is registered with the API first, then added to the local list, and
                // only then does the view refresh and re-sort.
                _MainWindow.TrueAPI.AddShortcut(item);
                _MainWindow.QuickLaunchList.Add(item);
                _MainWindow.UpdateQuickLaunchList();
                _MainWindow._QuickLaunchGrid.ReSortListView();
            }
            Application.Current.MainWindow.FlowDirection = originalFlow;
        }

        /// <summary>
        /// A handler that gets called when the MessageButton is clicked.
        /// Dispatches a thread to invoke the main MessageButton click to
        /// proceed with the specified action. This calls an overridden event.
        /// The display will also be sent to collapse.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">the routed parameters when the event occurs.</param>
        private void _MessageButton_Click(object sender, RoutedEventArgs e)
        {
            // The lock is taken on the clicked button itself.
            lock (sender as System.Windows.Controls.Button)
            {
                System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
                // The visibility check stops a second click from firing the event again once the
                // button is collapsed.
                if(OnButtonClickedEvent != null && button.Visibility == System.Windows.Visibility.Visible)
                { 
                    // Send priority runs the collapse synchronously, before listeners handle the
                    // click.
                    this.Dispatcher.Invoke(new SetCollapsedDelegate(SetCollapsed), DispatcherPriority.Send, button);
                    OnButtonClickedEvent(sender as System.Windows.Controls.Button);
                }
            }
        }

        /// <summary>
        /// A method used to set the visibility of a UIElement to Collapsed
        /// </summary>
        /// <param name="element">The UIElement needs to be set to collapsed</param>
        private void SetCollapsed(UIElement element)
        {
            element.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// An event fired when a user clicks to resume to a quicklaunch enrollment.
        /// </summary>
        /// <param name="sender">the sender of the event source</param>
        /// <param name="e">Routed parameters when event occurs.</param>
        private void _ResumeButton_Click(object sender, RoutedEventArgs e)
        {
            // Resuming always restarts enrollment on the right index finger.
            _HandControl.RightIndex.FingerStatus = Hand.FingerStatus.FingerEnrolling;
            _ResumeBorder.Visibility = Visibility.Collapsed;
            _Enrollment.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The event handler for when a shortcut item button is clicked; shows the item's details.
        /// </summary>
        /// <param name="sender">The button that was clicked.</param>
        public void HandleImageButtonClicked(object sender)
        {
            System.Windows.Controls.Button currentButton = sender as System.Windows.Controls.Button;
            if (currentButton != null && currentButton.DataContext is ShortcutItem)
            {
                // Any enrollment in progress is cancelled before the details dialog opens.
                if (_MainWindow._QuickLaunchEnrollment._HandControl.CheckForFingerStatus(Hand.FingerStatus.FingerEnrolling) > 0)
                {
                    TrueSuite.Util.Enrollment.CancelEnrollment();
                }
                ShortcutItem item = currentButton.DataContext as ShortcutItem;
                // Only the kinds that have details to show (not actions, applications or folders)
                // open the modal details dialog.
                if (item.Kind != ShortcutKind.Action && item.Kind != ShortcutKind.Application && item.Kind != ShortcutKind.Folder)
                {
                    ShortcutItemDetail d = new ShortcutItemDetail();
                    d.DataContext = currentButton.DataContext;
                    d.ShowDialog();
                }
            }
        }
        
    }
}
