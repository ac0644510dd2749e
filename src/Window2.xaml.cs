/*
 * A WPF player window for one media file, which is either dropped onto it or handed in by an
 * owning Window1. Loading a file sets the MediaElement source. MediaOpened then enables the
 * control bar and sizes the window to the video, and a one-second DispatcherTimer moves the seek
 * bar while playing. Every local play, pause, stop, end or reload reports to the owner through
 * o_ChangedPlaying with this window's index, and the owner can drive play state and seek-bar
 * refresh back through the o_ methods. The flags isSeekBarChanging, isMediaOpening and
 * isMediaResetting stop handlers from feeding back into each other.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace JimiPlayer {
	/// <summary>
	/// Window2.xaml の相互作用ロジック
	/// </summary>
	public partial class Window2 : Window {
		// window methods

		public Window2 () {
			InitializeComponent();
		}

		private void Window_Closing (object sender, System.ComponentModel.CancelEventArgs e) {
			// Only a disabled window really closes; while enabled the close is cancelled and the
			// owner is brought forward instead.
			if (this.IsEnabled) {
				e.Cancel = true;	// canceled as calling return-pressed methods
				owner2.Activate();
				return;
			}
			// Stops the timer so no tick fires against a closed window.
			dt.Stop();
		}

		private void Window_MouseLeftButtonDown (object sender, MouseButtonEventArgs e) {
			// for dragging window when the other parts (ex. mediaElement) got the mouse down
			DragMove();
		}

		private void Window_Loaded (object sender, RoutedEventArgs e) {
			// initialize
			isPlaying = false;
			isMediaLoaded = false;
			windowSizeRatio = 100;
			windowSizeChangeCount = 0;
			// Pins the button to its current laid-out width so switching between "Play" and
			// "Pause" text does not resize it.
			btnPlayPause.Width = btnPlayPause.ActualWidth;
			i_ChangeButtonPlayPause();
			i_CtrlEnable(false);// all the controls get disabled until media is loaded successfully
			// aspectRatio starts at 0, so switching to auto (-2) also runs the size check, which
			// returns early because no video size is known yet.
			i_mAspectRatioChange(t_ar.ar_auto);
			isSeekBarChanging = false;
			// The timer exists only after Loaded, so o_SetPlaying and the play buttons depend on
			// this having run.
			dt = new DispatcherTimer();
			dt.Tick += new EventHandler(i_dispatcherTimer_Tick);
			dt.Interval = new TimeSpan(0, 0, 1);
		}

		private void Window_DragEnter (object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				e.Effects = DragDropEffects.Copy;
			}
		}
		private void Window_Drop (object sender, DragEventArgs e) {
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if (files == null || files.Length == 0) return;
			// Only the first dropped file is loaded; any others are ignored.
			i_FileLoad(files[0]);
		}

		private void Window_SizeChanged (object sender, SizeChangedEventArgs e) {
			// mediaElement
			mediaElement1.Width = grid1.ActualWidth;
			// The video area is the grid minus the height of the control bar below it.
			mediaElement1.Height = grid1.ActualHeight - stackPanel1.ActualHeight;
			// window size
			UpdateLayout();
			// Skipped while i_SetMediaDispSize assigns Width and Height, since each assignment
			// re-enters here; that method calls this once itself afterwards.
			if (isMediaOpening) return;
			// aspectRatio is height divided by width: -2 means use the video's own shape, -1
			// (free) falls to the ar <= 0 return so the window resizes freely.
			double ar = aspectRatio;
			if (aspectRatio == -2 && mediaElement1.NaturalVideoHeight > 0 && mediaElement1.NaturalVideoWidth > 0) {
				ar = (double)mediaElement1.NaturalVideoHeight / mediaElement1.NaturalVideoWidth;
			}
			if (ar <= 0) return;
			if (mediaElement1.ActualWidth <= 0 && mediaElement1.ActualHeight <= 0) return;
			if (this.WindowState != WindowState.Normal) return;
			// Example: width 640 and ar 0.5625 want a height of 360; an actual 400 differs by 40 >
			// 0.125, so the height is corrected. At most three corrections in a row are made
			// before the counter must be reset, which bounds the loop when layout cannot hit the
			// exact size.
			if (Math.Abs(mediaElement1.ActualWidth * ar - mediaElement1.ActualHeight) > 0.125 && windowSizeChangeCount < 3) {
				// not fitted && acceptable to change now
				// trigger size-changed event
				windowSizeChangeCount += 1;
				if (mediaElement1.ActualWidth * ar > mediaElement1.ActualHeight) {
					// New height keeps the window chrome, adds grid width times ar for the video
					// and adds the control bar, e.g. a 640-wide grid at 0.5625 gets a 360-high
					// video area.
					this.Height = this.ActualHeight - grid1.ActualHeight + grid1.ActualWidth * ar + stackPanel1.ActualHeight;
				} else {
					this.Height = this.ActualHeight - grid1.ActualHeight + grid1.ActualWidth * ar + stackPanel1.ActualHeight;
				}
			} else {
				windowSizeChangeCount = 0;
			}
		}
		// end of window methods

		// mediaElement1 methods
		private void mediaElement1_MediaOpened (object sender, RoutedEventArgs e) {
			isMediaLoaded = true;
			i_CtrlEnable(true);
			// reloaded after failed or already loaded, don't do the following
			if (!isMediaResetting) {
				// NaturalDuration.TimeSpan throws when the duration has no time value, leaving the
				// slider maximum unchanged.
				try {
					slider1.Maximum = mediaElement1.NaturalDuration.TimeSpan.TotalMilliseconds;
				} catch {
					// Nothing to do
				}
				i_SetMediaDispSize();
				// set label content
				try {
					TimeSpan ts = mediaElement1.NaturalDuration.TimeSpan;
					// Hours excludes whole days, so a 25-hour length shows 01.
					labelT4.Content = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
				} catch {
					// Nothing to do
				}
			}
		}

		private void mediaElement1_MediaEnded (object sender, RoutedEventArgs e) {
			i_Stop();
			try {
				// Rewinds to the start so the next Play begins from zero.
				mediaElement1.Position = new TimeSpan();
			} catch {
				// Nothing to do
			}
			i_ChangeButtonPlayPause();
			owner2.o_ChangedPlaying(index, isPlaying);
		}

		private void mediaElement1_MediaFailed (object sender, ExceptionRoutedEventArgs e) {
			i_CtrlEnable(false);
			// The first failure after a successful open reloads the same Uri once; if that reload
			// also fails, isMediaLoaded is already false and the error message box is shown.
			if (isMediaLoaded) {
				isMediaLoaded = false;
				// if once loaded successfully, forced to reload
				Uri uri = mediaElement1.Source;
				i_Stop();
				isMediaResetting = true;
				// Clearing Source before restoring it forces the MediaElement to open the Uri
				// again.
				mediaElement1.Source = null;
				mediaElement1.Source = uri;
				i_ChangeButtonPlayPause();
				owner2.o_ChangedPlaying(index, isPlaying);
			} else {
				isMediaLoaded = false;
				MessageBox.Show(e.ErrorException.Message, Title);
			}
		}
		// end of mediaElement1 methods

		// seek-bar methods
		private void slider1_ValueChanged (object sender, RoutedPropertyChangedEventArgs<double> e) {
			// The slider holds milliseconds; the cast truncates fractions.
			TimeSpan ts = new TimeSpan(0, 0, 0, 0, (int)slider1.Value);
			// When i_SeekBarUpdate moves the slider, the flag is set so the player is not sought
			// back to the position it just reported; only user changes seek.
			if (!isSeekBarChanging) {
				mediaElement1.Position = ts;
			}
			labelT2.Content = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
		}
		// end of seek-bar methods

		// play/pause methods
		private void btnPlayPause_Click (object sender, RoutedEventArgs e) {
			if (isPlaying) {
				i_Pause();
			} else {
				i_Play();
			}
			i_ChangeButtonPlayPause();
			owner2.o_ChangedPlaying(index, isPlaying);
		}
		
		private void btnStop_Click (object sender, RoutedEventArgs e) {
			i_Stop();
			i_ChangeButtonPlayPause();
			owner2.o_ChangedPlaying(index, isPlaying);
		}
		// end of play/pause methods

		private void btnMute_Click (object sender, RoutedEventArgs e) {
			bool mute = mediaElement1.IsMuted;
			mediaElement1.IsMuted = !mute;
			// mute holds the old state, so the volume slider is enabled exactly when sound was
			// just turned back on.
			slider2.IsEnabled = mute;
		}

		// speed method
		private void btnSpeed_Click (object sender, RoutedEventArgs e) {
			double val;
			// A failed parse leaves 0; zero or negative speeds become 0 and the text is reset,
			// e.g. "abc" gives 0.
			double.TryParse(txtSpeed.Text, out val);
			if (val <= 0) {
				val = 0;
				txtSpeed.Text = "0.0";
			}
			mediaElement1.SpeedRatio = val;
		}
		// end of speed method
		
		private void btnBefore_Click (object sender, RoutedEventArgs e) {
			i_AddTime(-1);
		}

		private void btnAfter_Click (object sender, RoutedEventArgs e) {
			i_AddTime(1);
		}

		private void slider2_ValueChanged (object sender, RoutedPropertyChangedEventArgs<double> e) {
			mediaElement1.Volume = slider2.Value;
		}

		// menu methods
		private void mStretchNone_Click (object sender, RoutedEventArgs e) {
			i_mStretchChange(Stretch.None);
		}

		private void mStretchFill_Click (object sender, RoutedEventArgs e) {
			i_mStretchChange(Stretch.Fill);
		}

		private void mStretchUniform_Click (object sender, RoutedEventArgs e) {
			i_mStretchChange(Stretch.Uniform);
		}

		private void mStretchUniformToFill_Click (object sender, RoutedEventArgs e) {
			i_mStretchChange(Stretch.UniformToFill);
		}

		private void mAspectRatioAuto_Click (object sender, RoutedEventArgs e) {
			i_mAspectRatioChange(t_ar.ar_auto);
		}

		private void mAspectRatio16_9_Click (object sender, RoutedEventArgs e) {
			i_mAspectRatioChange(t_ar.ar_16_9);
		}

		private void mAspectRatio16_10_Click (object sender, RoutedEventArgs e) {
			i_mAspectRatioChange(t_ar.ar_16_10);
		}

		private void mAspectRatio4_3_Click (object sender, RoutedEventArgs e) {
			i_mAspectRatioChange(t_ar.ar_4_3);
		}

		private void mAspectRatioFree_Click (object sender, RoutedEventArgs e) {
			i_mAspectRatioChange(t_ar.ar_free);
		}

		private void mAspectRatioCustom_Click (object sender, RoutedEventArgs e) {
			i_mAspectRatioChange(t_ar.ar_custom);
		}

		private void mWindowSize50_Click (object sender, RoutedEventArgs e) {
			i_mWindowSizeChange(50);
		}

		private void mWindowSize100_Click (object sender, RoutedEventArgs e) {
			i_mWindowSizeChange(100);
		}

		private void mWindowSize150_Click (object sender, RoutedEventArgs e) {
			i_mWindowSizeChange(150);
		}

		private void mWindowSize200_Click (object sender, RoutedEventArgs e) {
			i_mWindowSizeChange(200);
		}

		private void mWindowSizeCustom_Click (object sender, RoutedEventArgs e) {
			// 0 selects the custom size dialog in i_mWindowSizeChange.
			i_mWindowSizeChange(0);
		}
		// end of menu methods


		// public methods
		public void o_SetIndex (int index) {
			this.index = index;
		}

		public void o_SetName (string myname) {
			this.myname = myname;
			// The file name is appended after the colon by i_FileLoad.
			this.Title = myname + ":";
		}

		public void o_SetOwner2 (Window1 owner2) {
			this.owner2 = owner2;
		}

		public bool o_GetPlaying () {
			return this.isPlaying;
		}

		public void o_SetPlaying (bool isPlaying) {
			// called by another window
			this.isPlaying = isPlaying;
			i_ChangeButtonPlayPause();
			if (isPlaying) {
				// Lets the owner start or stop this window's seek-bar timer without touching the
				// media itself.
				dt.Start();
			} else {
				dt.Stop();
				i_SeekBarUpdate();
			}
		}

		public System.Windows.Controls.MediaElement o_GetMediaElement () {
			return mediaElement1;
		}

		public void o_SeekBarUpdate () {
			// called by another window
			i_SeekBarUpdate();
		}

		public void o_FileLoad (string file) {
			i_FileLoad(file);
		}
		// end of public methods


		// private methods
		private void i_ChangeButtonPlayPause () {
			if (!isPlaying) {
				btnPlayPause.Content = "Play";
			} else {
				btnPlayPause.Content = "Pause";
			}
			// The button can only be pressed once media has opened.
			btnPlayPause.IsEnabled = isMediaLoaded;
		}

		private void i_AddTime (int sign) {
			int deltaMilliSec;
			// cbAddTime holds milliseconds; a failed parse gives 0 and no jump. Example: "5000"
			// with sign -1 at 3 s gives -2 s, clamped to 0.
			int.TryParse(cbAddTime.Text, out deltaMilliSec);
			TimeSpan ts = new TimeSpan(0, 0, 0, 0, sign * deltaMilliSec);
			TimeSpan val = mediaElement1.Position;
			val = val.Add(ts);
			try {
				if (val < new TimeSpan()) {
					val = new TimeSpan();
				}
			} catch {
				// Nothing to do
			}
			mediaElement1.Position = val;
			i_SeekBarUpdate();
		}

		private void i_dispatcherTimer_Tick (object sender, EventArgs e) {
			i_SeekBarUpdate();
		}

		private void i_SeekBarUpdate () {
			isSeekBarChanging = true;
			TimeSpan ts = mediaElement1.Position;
			slider1.Value = ts.TotalMilliseconds;
			// Makes WPF re-evaluate command CanExecute states after the position change.
			CommandManager.InvalidateRequerySuggested();
			labelT2.Content = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
			isSeekBarChanging = false;
		}

		private void i_mStretchChange (System.Windows.Media.Stretch s) {
			// change the data
			mediaElement1.Stretch = s;
			// reflect the data to menu state
			mStretchNone.IsChecked = (s == Stretch.None);
			mStretchFill.IsChecked = (s == Stretch.Fill);
			mStretchUniform.IsChecked = (s == Stretch.Uniform);
			mStretchUniformToFill.IsChecked = (s == Stretch.UniformToFill);
		}

		// local declaration
		private enum t_ar { ar_auto = 0, ar_16_9 = 1, ar_16_10 = 2, ar_4_3 = 3, ar_free = 4, ar_custom = 5 };
		/// <summary>
		/// Ratios are height over width, e.g. 16:9 is 9/16 = 0.5625. Custom opens a dialog seeded
		/// with the current ratio, or the video's own when the current one is auto or free.
		/// </summary>
		private void i_mAspectRatioChange (t_ar ar) {
			// check custom
			double prevAR = aspectRatio;
			switch (ar) {
				case t_ar.ar_auto:
					aspectRatio = -2;
					break;
				case t_ar.ar_16_9:
					aspectRatio = (double)9/16;
					break;
				case t_ar.ar_16_10:
					aspectRatio = (double)10/16;
					break;
				case t_ar.ar_4_3:
					aspectRatio = (double)3/4;
					break;
				case t_ar.ar_free:
					aspectRatio = -1;
					break;
				default:
					double arnow = aspectRatio;
					if (arnow <= 0 && mediaElement1.NaturalVideoHeight > 0 && mediaElement1.NaturalVideoWidth > 0) {
						arnow = (double)mediaElement1.NaturalVideoHeight / mediaElement1.NaturalVideoWidth;
					}
					Window3 aspectRatioDialog = new Window3(arnow);
					bool? result = aspectRatioDialog.ShowDialog();
					if (result == true) {
						// Accepting the dialog with a ratio of 0 or less keeps the old ratio but
						// still marks custom as checked.
						if (aspectRatioDialog.ratio > 0) {
							aspectRatio = aspectRatioDialog.ratio;
						}
					} else {
						// On cancel, custom is unchecked only if some other item is still checked,
						// and the ratio is left as it was.
						foreach (MenuItem mi in mAspectRatio.Items) {
							if (mAspectRatioCustom.Equals(mi) || !mi.IsChecked) continue;
							mAspectRatioCustom.IsChecked = false;
							break;
						}
						return;
					}
					break;
			}
			mAspectRatioAuto.IsChecked = (ar == t_ar.ar_auto);
			mAspectRatio16_9.IsChecked = (ar == t_ar.ar_16_9);
			mAspectRatio16_10.IsChecked = (ar == t_ar.ar_16_10);
			mAspectRatio4_3.IsChecked = (ar == t_ar.ar_4_3);
			mAspectRatioFree.IsChecked = (ar == t_ar.ar_free);
			mAspectRatioCustom.IsChecked = (ar == t_ar.ar_custom);
			// Only a real change resizes, with the correction counter reset so three fresh
			// attempts are allowed.
			if (prevAR != aspectRatio) {
				windowSizeChangeCount = 0;
				Window_SizeChanged(null, null);
			}
		}

		/// <summary>
		/// ratio is a percentage of the video's natural size; 0 opens the dialog, seeded with the
		/// current value or 100 if none is set.
		/// </summary>
		private void i_mWindowSizeChange (double ratio) {
			// check custom
			if (ratio > 0) {
				windowSizeRatio = ratio;
			} else {
				double windowRatio = windowSizeRatio;
				if (windowRatio <= 0) {
					windowRatio = 100;
				}
				Window4 windowSizeDialog = new Window4(windowRatio);
				bool? result = windowSizeDialog.ShowDialog();
				if (result == true) {
					if (windowSizeDialog.ratio > 0) {
						windowSizeRatio = windowSizeDialog.ratio;
					}
				} else {
					foreach (MenuItem mi in mWindowSize.Items) {
						if (mWindowSizeCustom.Equals(mi) || !mi.IsChecked) continue;
						mWindowSizeCustom.IsChecked = false;
						break;
					}
					return;
				}
			}
			mWindowSize50.IsChecked = (ratio == 50);
			mWindowSize100.IsChecked = (ratio == 100);
			mWindowSize150.IsChecked = (ratio == 150);
			mWindowSize200.IsChecked = (ratio == 200);
			// Custom is checked only for the dialog path, whatever value the dialog returned.
			mWindowSizeCustom.IsChecked = (ratio == 0);
			i_SetMediaDispSize();
		}

		private void i_CtrlEnable (bool enable) {
			foreach (UIElement element in stackPanel1.Children) {
				if (slider2.Equals(element)) {
					// The volume slider also stays off while muted.
					element.IsEnabled = enable && !mediaElement1.IsMuted;
				} else {
					element.IsEnabled = enable;
				}
			}
		}

		private void i_Play () {
			isPlaying = true;
			mediaElement1.Play();
			dt.Start();
		}

		private void i_Pause () {
			isPlaying = false;
			mediaElement1.Pause();
			dt.Stop();
			i_SeekBarUpdate();
		}

		private void i_Stop () {
			isPlaying = false;
			mediaElement1.Stop();
			dt.Stop();
			i_SeekBarUpdate();
		}

		/// <summary>
		/// Example: 1280x720 at 50% gives 640x360; a set ratio then replaces the height with
		/// width*ar, while free keeps the scaled height. Chrome outside the grid and the control
		/// bar height are then added.
		/// </summary>
		private void i_SetMediaDispSize () {
			double useWidth = mediaElement1.NaturalVideoWidth;
			double useHeight = mediaElement1.NaturalVideoHeight;
			if (useWidth <= 0 || useHeight <= 0) {
				return;
			}
			useWidth = useWidth * windowSizeRatio / 100;
			useHeight = useHeight * windowSizeRatio / 100;
			double ar = aspectRatio;
			if (aspectRatio == -2 && mediaElement1.NaturalVideoHeight > 0 && mediaElement1.NaturalVideoWidth > 0) {
				ar = (double)mediaElement1.NaturalVideoHeight / mediaElement1.NaturalVideoWidth;
			}
			if (ar > 0) {
				useHeight = useWidth * ar;
			}
			// check window size
			useWidth = useWidth + RenderSize.Width - grid1.ActualWidth;
			useHeight = useHeight + RenderSize.Height - grid1.ActualHeight + stackPanel1.ActualHeight;
			windowSizeChangeCount = 0;
			// Blocks Window_SizeChanged during the two assignments; the explicit call afterwards
			// fits the height once.
			isMediaOpening = true;
			this.Width = useWidth;
			this.Height = useHeight;
			isMediaOpening = false;
			Window_SizeChanged(null, null);
		}

		private void i_FileLoad (String file) {
			// media file changed
			isMediaLoaded = false;
			i_CtrlEnable(false);
			// Cleared so the new file's MediaOpened does the full seek-range, size and label
			// setup.
			isMediaResetting = false;// caution!
			i_Stop();
			i_ChangeButtonPlayPause();
			owner2.o_ChangedPlaying(index, isPlaying);
			Title = myname + ":" + System.IO.Path.GetFileName(file);
			// Clearing first makes dropping the same file again reopen it.
			mediaElement1.Source = null;
			mediaElement1.Source = new Uri(file);
		}
		// end of private methods
		// and private vals
		private int index;
		private string myname;
		private Window1 owner2;
		private bool isPlaying;
		private DispatcherTimer dt;
		private bool isSeekBarChanging;
		private bool isMediaLoaded;
		private bool isMediaResetting;
		private bool isMediaOpening;
		/// <summary>
		/// Counts consecutive height corrections in Window_SizeChanged; limited to three.
		/// </summary>
		private int windowSizeChangeCount;
		private double aspectRatio;
		/// <summary>
		/// Percentage applied to the natural video size; 100 after load.
		/// </summary>
		private double windowSizeRatio;
	}

	internal static class MyCommon {
		public const int WCOUNT = 3;
	}
}
