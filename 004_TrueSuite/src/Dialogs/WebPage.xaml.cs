/*
 * Shows a web page inside this dialog through a Windows Forms WebBrowser that is built when the
 * dialog loads. The browser is locked down against drag-and-drop, context menus, shortcuts and
 * script error popups. It is pointed at a URL whose query value comes from RijndaelSimple.Encrypt.
 * Its loading progress drives _Progress, and _Overlay becomes visible once a document has finished
 * loading.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;


using System.Runtime.Serialization.Json;
using TrueSuite.Util;
using TrueSuite.Dialogs;
using System.Windows.Forms;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Printing.Interop;
using System.Windows.Xps.Serialization;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for WebPage.xaml
    /// </summary>
    public partial class WebPage : DialogBase
    {
        private System.Windows.Forms.WebBrowser _webBrowser = null;
        public WebPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(WebPage_Loaded);
        }

        void WebPage_Loaded(object sender, RoutedEventArgs e)
        {
            _webBrowser = new System.Windows.Forms.WebBrowser();

            _webBrowser.AllowWebBrowserDrop = false;
            _webBrowser.IsWebBrowserContextMenuEnabled = false;
            _webBrowser.ScriptErrorsSuppressed = true;
            _webBrowser.WebBrowserShortcutsEnabled = false;

            // Both handlers are attached before Url is set, so progress and completion from the
            // first navigation reach _Progress and _Overlay.
            _webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_webBrowser_DocumentCompleted);
            _webBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(_webBrowser_ProgressChanged);

            string shortName = "tshpstore";


        // With an en-US UI culture this is "s;tshpstore;en-US"; the whole string goes through
        // RijndaelSimple.Encrypt and is appended as the data parameter.
        string stringFormat = "s;" + shortName + ";" + CultureInfo.CurrentUICulture.ToString();
            _webBrowser.Url = new Uri("http://redirect.vendor.example/gather.aspx?data=" + RijndaelSimple.Encrypt(stringFormat));

            _Host.Child = _webBrowser;
        }

        private void _webBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            // The browser reports progress as long values, which are cast to double for the WPF
            // progress bar; Maximum is set before Value on each update.
            _Progress.Maximum = (Double)e.MaximumProgress;
            _Progress.Value = (Double)e.CurrentProgress;
        }
        private void _webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            _Overlay.Visibility = Visibility.Visible;
        }
    }
}
