/*
 * A WPF text box that turns typing into delayed search requests. Each non-empty text change
 * restarts a timer, and when the timer fires, Enter is pressed or the template's search image is
 * clicked, the box switches to search mode and notifies subscribers. Emptying the text while in
 * search mode, or clicking the template's clear button, resets it to input mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System;

namespace TrueSuite.Controls
{
	public class SearchTextBox : TextBox
	{
		public delegate void SearchModeChanged(TextBoxMode mode);
		
		public event SearchModeChanged OnSearchModeChanged;
		
		DispatcherTimer _SearchDelayTimer;
		
		public static DependencyProperty SearchModePropety = DependencyProperty.Register("SearchMode", typeof(TextBoxMode), typeof(SearchTextBox), new PropertyMetadata(TextBoxMode.InputMode));
		public static DependencyProperty SearchTimeDelayProperty = DependencyProperty.Register("SearchTimeDelay", typeof(Duration), typeof(SearchTextBox), new PropertyMetadata(new Duration(new TimeSpan(0, 0, 0, 0, 500))));
		
		static SearchTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
		}
		
		public SearchTextBox()
			: base()
		{
			_SearchDelayTimer = new DispatcherTimer();
			
			// The interval is copied from SearchTimeDelay only here, so later changes to that
			// property do not reach the timer.
			_SearchDelayTimer.Interval = SearchTimeDelay.TimeSpan;
			_SearchDelayTimer.Tick += OnSearchDelayTimer;
		}
		
		public TextBoxMode SearchMode
		{
			set
			{
				SetValue(SearchModePropety, value);
			}
			
			get
			{
				return (TextBoxMode)GetValue(SearchModePropety);
			}
		}
		
		public Duration SearchTimeDelay
		{
			set
			{
				SetValue(SearchTimeDelayProperty, value);
			}
			
			get
			{
				return (Duration)GetValue(SearchTimeDelayProperty);
			}
		}
		
		private void OnSearchDelayTimer(object sender, EventArgs e)
		{
			// Stopping makes each countdown fire once.
			_SearchDelayTimer.Stop();
			
			RaiseSearchEvent();
		}
		
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			
			if((SearchMode == TextBoxMode.SearchMode) && (Text.Length == 0))
			{
				this._SearchDelayTimer.Stop();
				
				RaiseClearEvent();
				
				return;
			}
			
			if(Text.Length > 0)
			{
				// Stop then Start restarts the countdown, so a search fires only after a pause of
				// SearchTimeDelay (500 ms by default) since the last change; typing every 200 ms
				// never fires it.
				this._SearchDelayTimer.Stop();
				this._SearchDelayTimer.Start();
			}
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Enter searches at once, cancelling any pending tick, and is not passed to the base
			// TextBox.
			if((e.Key == Key.Return) || (e.Key == Key.Enter))
			{
				_SearchDelayTimer.Stop();
				
				RaiseSearchEvent();
			}
			else base.OnKeyDown(e);
		}
		
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			
			// Both template parts are optional: the as-casts and null checks skip any that are
			// missing or of another type.
			Image searchImage = GetTemplateChild("SearchImage") as Image;
			Button clearImage = GetTemplateChild("ClearImage") as Button;
			
			if(searchImage != null)
			{
				searchImage.MouseLeftButtonUp += searchImage_MouseLeftButtonUp;
			}
			
			if(clearImage != null)
			{
				clearImage.Click += clearBtn_Click;
			}
		}
		
		private void searchImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_SearchDelayTimer.Stop();
			
			RaiseSearchEvent();
		}
		
		private void clearBtn_Click(object sender, RoutedEventArgs e)
		{
			_SearchDelayTimer.Stop();
			
			RaiseClearEvent();
		}
		
		private void RaiseSearchEvent()
		{
			// With empty text the mode stays unchanged, yet subscribers are still told SearchMode.
			if(!string.IsNullOrEmpty(Text))
				SearchMode = TextBoxMode.SearchMode;
			
			if(this.OnSearchModeChanged != null)
			{
				OnSearchModeChanged(TextBoxMode.SearchMode);
			}
		}
		
		private void RaiseClearEvent()
		{
			// Text is cleared before the mode changes.
			this.Text = "";
			
			SearchMode = TextBoxMode.InputMode;
			
			if(this.OnSearchModeChanged != null)
			{
				OnSearchModeChanged(TextBoxMode.InputMode);
			}
		}
	}
}
