/*
 * Delays searching while the user types: each non-empty edit restarts a DispatcherTimer, and when
 * it ticks, or Enter or the search button is used, RaiseSearchEvent sets SearchMode and notifies
 * OnSearchModeChanged. Clearing, by the clear button or by emptying the text while searching,
 * returns to InputMode and notifies too. Each SearchMode change shows or hides the ClearImage
 * button inside the text box template.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TrueSuite.Controls
{
	/// <summary>
	/// Interaction logic for SearchTextbox.xaml
	/// </summary>
	public partial class SearchTextbox : UserControl
	{
		public delegate void SearchModeChanged(TextBoxMode mode);

		public event SearchModeChanged OnSearchModeChanged;

		public static DependencyProperty SearchModePropety =
			 DependencyProperty.Register("SearchMode", typeof(TextBoxMode),
			 typeof(SearchTextbox), new PropertyMetadata(TextBoxMode.InputMode, OnSearchModeChangedCallback));

		public TextBoxMode SearchMode
		{
			get { return (TextBoxMode)GetValue(SearchModePropety); }
			set { SetValue(SearchModePropety, value); }
		}

		public static void OnSearchModeChangedCallback(
				DependencyObject d,
				DependencyPropertyChangedEventArgs e)
		{
			SearchTextbox st = d as SearchTextbox;
			// TextBox Template를 찾아서 SearchMode가 바뀔때 
			// Close Button을 Show/Hide 한다.
			if (st != null)
			{
				Button closeButton = (Button)st._TextBox.Template.FindName("ClearImage", st._TextBox);
				if (closeButton != null)
				{
					if (st.SearchMode == TextBoxMode.SearchMode)
					{
						closeButton.Visibility = Visibility.Visible;
					}
					else
					{
						closeButton.Visibility = Visibility.Hidden;
					}
				}
			}
		}

		public static DependencyProperty SearchTimeDelayProperty =
			DependencyProperty.Register("SearchTimeDelay", typeof(Duration),
			typeof(SearchTextbox), new PropertyMetadata(new Duration(new TimeSpan(0, 0, 0, 0, 500))));

		public Duration SearchTimeDelay
		{
			get { return (Duration)GetValue(SearchTimeDelayProperty); }
			set { SetValue(SearchTimeDelayProperty, value); }
		}

		private System.Windows.Threading.DispatcherTimer _SearchDelayTimer;

		public SearchTextbox()
		{
			this.InitializeComponent();

			_SearchDelayTimer = new System.Windows.Threading.DispatcherTimer();
			// The interval is read once here, so a SearchTimeDelay set after construction does not
			// change it; the default is 500 ms.
			_SearchDelayTimer.Interval = SearchTimeDelay.TimeSpan;
			_SearchDelayTimer.Tick += new EventHandler(OnSearchDelayTimer);
		}

		private void OnSearchDelayTimer(object sender, EventArgs e)
		{
			_SearchDelayTimer.Stop();
			RaiseSearchEvent();
		}

		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// Enter is handled without calling the base, so the search fires at once and any
			// pending timer tick is cancelled.
			if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
			{
				_SearchDelayTimer.Stop();
				RaiseSearchEvent();
				return;
			}
			base.OnKeyDown(e);
		}

		private void searchBtn_Click(object sender, RoutedEventArgs e)
		{
			_SearchDelayTimer.Stop();
			RaiseSearchEvent();
		}

		private void clearBtn_Click(object sender, RoutedEventArgs e)
		{
			_SearchDelayTimer.Stop();
			RaiseClearEvent();

		}

		internal void RaiseSearchEvent()
		{
			// SearchMode changes only when there is text, but subscribers are told SearchMode even
			// for an empty box.
			if (!String.IsNullOrEmpty(_TextBox.Text))
			{
				SearchMode = TextBoxMode.SearchMode;
			}

			if (OnSearchModeChanged != null)
			{
				OnSearchModeChanged(TextBoxMode.SearchMode);					
			}
		}

		internal void RaiseClearEvent()
		{
			// Setting Text while SearchMode is still SearchMode fires TextBox_TextChanged, which
			// re-enters this method, so subscribers can receive InputMode twice.
			_TextBox.Text = "";
			SearchMode = TextBoxMode.InputMode;

			if (OnSearchModeChanged != null)
			{
				OnSearchModeChanged(TextBoxMode.InputMode);
			}
		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (SearchMode == TextBoxMode.SearchMode && _TextBox.Text.Length == 0) // ClearMode
			{				
				_SearchDelayTimer.Stop();
				RaiseClearEvent();
			}
			else if (_TextBox.Text.Length != 0)
			{
				// Stop then Start resets the countdown, so the search fires only once the delay
				// passes with no further typing; emptying the box while already in InputMode does
				// nothing.
				_SearchDelayTimer.Stop();
				_SearchDelayTimer.Start();
			}
		}

	}
}
