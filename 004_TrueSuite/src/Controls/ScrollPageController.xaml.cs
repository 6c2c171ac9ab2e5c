/*
 * Exposes a page count and a selected page as dependency properties: setting PageCount refills the
 * inner _ListBox with one integer item per page, and each change to SelectedPage is passed on to
 * OnSelectedPageChanged subscribers.
 */
using System.Windows;
using System.Windows.Controls;

namespace TrueSuite.Controls
{
	/// <summary>
	/// Interaction logic for ScrollPageController.xaml
	/// </summary>
	public partial class ScrollPageController : UserControl
	{
		public delegate void SelectedPageChanged(int newPage);

		public event SelectedPageChanged OnSelectedPageChanged;

		public static readonly DependencyProperty PageCountProperty =
						  DependencyProperty.Register("PageCount", typeof(int), typeof(ScrollPageController),
						  new UIPropertyMetadata(0, OnPageCountChangedCallback));

		/// <summary>
		/// Defaults to -1, which lies outside the 0-based page numbers that PageCount puts in the
		/// list.
		/// </summary>
		public static readonly DependencyProperty SelectedPageProperty =
						  DependencyProperty.Register("SelectedPage", typeof(int), typeof(ScrollPageController),
						  new UIPropertyMetadata(-1, OnSelectedPageChangedCallback));

		public ScrollPageController()
		{
			InitializeComponent();
		}

		public int PageCount
		{
			get { return (int)GetValue(PageCountProperty); }
			set { SetValue(PageCountProperty, value); }
		}

		private static void OnPageCountChangedCallback(
				  DependencyObject d,
				  DependencyPropertyChangedEventArgs e)
		{
			ScrollPageController spc = d as ScrollPageController;
			if (spc != null)
			{
				int pageCount = (int)e.NewValue;

				// Items are rebuilt from scratch as 0 to count-1, so PageCount 3 gives items 0, 1,
				// 2; zero or a negative count leaves the list empty.
				spc._ListBox.Items.Clear();
				for (int i = 0; i < pageCount; i++)
				{
					spc._ListBox.Items.Add(i);
				}
			}
		}

		public int SelectedPage
		{
			get { return (int)GetValue(SelectedPageProperty); }
			set { SetValue(SelectedPageProperty, value); }
		}

		private static void OnSelectedPageChangedCallback(
				  DependencyObject d,
				  DependencyPropertyChangedEventArgs e)
		{
			ScrollPageController spc = d as ScrollPageController;
			if (spc != null)
			{
				// WPF calls this only when the value actually changes, so setting the same page
				// again raises no event.
				if (spc.OnSelectedPageChanged != null)
				{
					spc.OnSelectedPageChanged((int)e.NewValue);
				}
			}
		}
	}
}
