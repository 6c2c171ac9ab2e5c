/*
 * Paginates shortcut elements for printing by flowing them into WrapPanels, one per page, each
 * laid out in the printable area left after the margins. Elements are added one at a time through
 * AddElement, which fills the last page and starts a new one when that panel overflows. GetPage
 * lays a page out at the margin offset and wraps it in a DocumentPage. All pages are built before
 * they are requested, which is why the page count is reported as valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TrueSuite;
using TrueSuite.Data;

namespace TrueSuite.Util
{
    internal class ShortcutPaginator : DocumentPaginator
    {
        #region private members

        private Size _PageSize;
        private Size _PrintablePageSize;
        private List<WrapPanel> _ShortCutitemPages;
        private Thickness _PageMargin;
        #endregion

        public ShortcutPaginator(Size pageSize, Thickness margin)
        {
            PageSize = pageSize;
            // The printable size is the page size less the margins; for example, 816×1056 with 48
            // on each side gives 720×960.
            _PrintablePageSize = new Size(pageSize.Width - margin.Left - margin.Right, pageSize.Height - margin.Top - margin.Bottom);

            _ShortCutitemPages = new List<WrapPanel>();
            _ShortCutitemPages.Add(_CreateNewPage());
            _PageMargin = margin;
        }

        public void AddElement(UIElement element)
        {
            WrapPanel page = _ShortCutitemPages[_ShortCutitemPages.Count - 1];
            page.Children.Add(element);

            //Check if exceed
            page.Measure(_PrintablePageSize);
            page.Arrange(new Rect(new Point(0, 0), _PrintablePageSize));
            // The panel is laid out at printable size after each addition; if it grows beyond that
            // size, the element moves to a fresh page. The new page is not measured, so an element
            // larger than the printable area still gets a page to itself.
            if (page.ActualHeight > _PrintablePageSize.Height || page.ActualWidth > _PrintablePageSize.Width)
            {
                //Remove & Create new
                page.Children.Remove(element);
                WrapPanel newPage = _CreateNewPage();
                newPage.Children.Add(element);
                _ShortCutitemPages.Add(newPage);
            }
        }

        private WrapPanel _CreateNewPage()
        {
            return new WrapPanel();
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage retVal = null;
            // A pageNumber at or past the page count returns null.
            if (pageNumber < _ShortCutitemPages.Count)
            {
                UIElement page = _ShortCutitemPages[pageNumber];
                page.Measure(_PrintablePageSize);
                // Arranging at the left and top margins places the printable area inside the full
                // page.
                page.Arrange(new Rect(new Point(_PageMargin.Left, _PageMargin.Top), _PrintablePageSize));

                retVal = new DocumentPage(page);
            }

            return retVal;
        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            get
            {
                return _ShortCutitemPages.Count;
            }
        }

        public override Size PageSize
        {
            get
            {
                return _PageSize;
            }
            set
            {
                _PageSize = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
    }
}
