/*
 * Disables keyboard scrolling: OnKeyDown returns without calling the base ScrollViewer handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TrueSuite.Controls
{
    public class ScrollViewerEx : ScrollViewer
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            return;
        }
    }
}
