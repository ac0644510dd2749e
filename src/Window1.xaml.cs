/*
 * Controls MyCommon.WCOUNT child Window2 windows, each holding a MediaElement, from one panel.
 * Window_Loaded creates the children and the index-aligned arrays w and m, which every handler
 * then uses. The buttons apply play, pause, stop, mute, speed, seeking and sync offsets to all the
 * players. Children report playing changes through o_ChangedPlaying, which recomputes the shared
 * playing state that sets the Play/Pause caption.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JimiPlayer
{
	public partial class Window1 : Window
	{
		/// <summary>
		/// none means no child plays, all means every child plays, and mix means they differ. Only
		/// none shows Play on the button.
		/// </summary>
		private enum t_playing { none, mix, all };
		
		/// <summary>
		/// Index 0 is the main window and higher indexes are subs; m[i] belongs to w[i].
		/// </summary>
		private Window2[] w;
		private MediaElement[] m;
		private t_playing playing;

		public Window1()
		{
			// 初期化
			InitializeComponent();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// ウインドウを閉じる
			// ウインドウを非表示・無効のまま終了
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				w[i].Visibility = Visibility.Hidden;
				w[i].IsEnabled = false;
				w[i].Close();
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// サブウィンドウを３つ作る
			playing = t_playing.none;
			// Both arrays are filled here, so the handlers below depend on Loaded having run.
			w = new Window2[MyCommon.WCOUNT];
			m = new MediaElement[MyCommon.WCOUNT];
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				w[i] = new Window2();
				w[i].o_SetOwner2(this);
				w[i].o_SetIndex(i);
				if(i == 0)
				{
					w[i].o_SetName("main");
				}
				else
				{
					// Subs are named by index, for example sub1 and sub2.
					w[i].o_SetName("sub" + i);
				}
				w[i].Show();
				m[i] = w[i].o_GetMediaElement();
			}

			// ウインドウの重なり優先度
			for(int i=MyCommon.WCOUNT-1; i>=0; i--)
			{
				// Activating from the last index down leaves the main child, index 0, on top of
				// the subs.
				w[i].Activate();
			}

			
			// 本体ウインドウをアクティブ化する
			Activate();

			// 外観の調整
			btnPlayPause.Width = btnPlayPause.ActualWidth;
			// The width fixed just above keeps the button from resizing when its caption changes.
			this.i_ChangeButtonPlayPause();

			string[] cmds = Environment.GetCommandLineArgs();
			// Argument 0 is the program path, so cmds[1] goes to main and cmds[2] to sub1.
			// Arguments beyond WCOUNT are ignored.
			for(int i=0; i+1<cmds.Length; i++)
			{
				if(i >= MyCommon.WCOUNT)
					break;
				w[i].o_FileLoad(cmds[i+1]);
			}
		}
		
		private void Window_DragEnter(object sender, DragEventArgs e)
		{
			if(e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effects = DragDropEffects.Copy;
			}
		}
		
		private void Window_Drop(object sender, DragEventArgs e)
		{
			string[] dropFiles =
				(string[])(e.Data.GetData(DataFormats.FileDrop));
			if(dropFiles == null)
				return;
			// The first dropped file goes to main and the rest go to the subs in order. Extra
			// files are ignored.
			for(int i=0; i<dropFiles.Length; i++)
			{
				if(i >= MyCommon.WCOUNT)
					break;
				w[i].o_FileLoad(dropFiles[i]);
			}
		}
		
		// 全体に対するボタンコントロール
		
		private void btnPlayPause_Click(object sender, RoutedEventArgs e)
		{
			btnPlayPause.IsEnabled = false;

			// The choice follows the caption, so the mix state, which shows Pause, pauses every
			// child.
			if(btnPlayPause.Content.ToString() == "Play")
			{
				for(int i=0; i<MyCommon.WCOUNT; i++)
				{
					w[i].o_SetPlaying(true);
				}
				for(int i=0; i<MyCommon.WCOUNT; i++)
				{
					m[i].Play(); // 再生
				}
				playing = t_playing.all;
			}
			else
			{
				for(int i=0; i<MyCommon.WCOUNT; i++)
				{
					w[i].o_SetPlaying(false);
				}
				for(int i=0; i<MyCommon.WCOUNT; i++)
				{
					m[i].Pause(); // 停止
				}
				playing = t_playing.none;
			}

			this.i_ChangeButtonPlayPause();

			btnPlayPause.IsEnabled = true;
		}


		private void btnStop_Click(object sender, RoutedEventArgs e)
		{
			// まず停止する
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				// Stop returns each medium to its start, unlike Pause.
				m[i].Stop();
			}
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				w[i].o_SetPlaying(false);
			}

			playing = t_playing.none;
			this.i_ChangeButtonPlayPause();
		}

		private void btnMute_Click(object sender, RoutedEventArgs e)
		{
			// If every player is muted, all are unmuted; otherwise all are muted. The volume
			// sliders are enabled only when unmuted.
			bool isMute = true;
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				if(!m[i].IsMuted)
				{
					isMute = false;
					break;
				}
			}
			slider2.IsEnabled = isMute;
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				m[i].IsMuted = !isMute;
				w[i].slider2.IsEnabled =  isMute;
			}
		}

		private void btnSpeed_Click(object sender, RoutedEventArgs e)
		{
			// 全体の再生速度
			double speed;
			// Unparsable text leaves speed at 0. Zero or negative input sets every ratio to 0 and
			// rewrites the text to 0.0.
			double.TryParse(txtSpeed.Text, out speed);
			if(speed <= 0) { speed = 0; txtSpeed.Text = "0.0"; }
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				m[i].SpeedRatio = speed;
			}
		}

		private void btnBefore_Click(object sender, RoutedEventArgs e)
		{
			// 前に戻す
			this.i_AddTime(-1);
		}

		private void btnAfter_Click(object sender, RoutedEventArgs e)
		{
			// 後に進める
			this.i_AddTime(1);
		}

		private void btnSetDelay_Click(object sender, RoutedEventArgs e)
		{
			// シンクロ時間設定
			int delay; // ミリ秒
			int.TryParse(txtDelay.Text, out delay);
			TimeSpan delayTs = new TimeSpan(0, 0, 0, 0, delay);
			// Combo box index 0 selects sub1, m[1].
			int which = 1 + comboBoxSubDelay.SelectedIndex;
			// A positive delay sets the sub that many ms behind main; for example, main at 10 s
			// with 500 gives the sub 9.5 s. If main is earlier than the delay, main moves to the
			// delay and the sub moves to zero.
			if(delay >= 0)
			{
				// サブを進める
				TimeSpan now = m[0].Position;
				if(now >= delayTs)
				{
					m[0].Position = now;
					m[which].Position = now - delayTs;
				}
				else
				{
					// サブが0未満になるとき
					m[0].Position = delayTs;
					m[which].Position = TimeSpan.Zero;
				}
			}
			else
			{
				// メインを進める
				TimeSpan now = m[0].Position;
				m[0].Position = now;
				// A negative delay puts the sub ahead; for example, main at 10 s with -500 gives
				// 10.5 s.
				m[which].Position = now - delayTs;
			}
		}

		private void btnGetDelay_Click(object sender, RoutedEventArgs e)
		{
			// シンクロ時間取得
			// 差の時間ミリ秒
			int which = 1 + comboBoxSubDelay.SelectedIndex;
			TimeSpan mainPos = m[0].Position;
			TimeSpan subPos = m[which].Position;
			// This is main minus sub, rounded in ms, which is the value btnSetDelay applies back.
			// For example, main at 10 s and sub at 9.5 s give 500.
			var delay = Math.Round((mainPos - subPos).TotalMilliseconds);
			txtDelay.Text = delay.ToString();
		}

		private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// 全体の音量
			if(w == null) return;
			// The null checks cover value changes raised before Window_Loaded fills w.
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				if(w[i] == null) return;
				w[i].slider2.Value = slider2.Value;
			}
		}

		// ----------------------------------------------------------------
		// コールバック関数
		//

		// 子から呼ばれる
		public void o_ChangedPlaying(int index, bool isPlaying)
		{
			// playing の計算
			bool mainPlaying = w[0].o_GetPlaying();
			int i;
			// The loop stops at the first sub whose flag differs from main, so i below WCOUNT
			// means mix. The state is reread from every child.
			for(i=1; i<MyCommon.WCOUNT; i++)
			{
				if(mainPlaying != w[i].o_GetPlaying())
					break;
			}
			if(i < MyCommon.WCOUNT)
				playing = t_playing.mix;
			else if(mainPlaying == true)
				playing = t_playing.all;
			else
				playing = t_playing.none;

			i_ChangeButtonPlayPause();
		}
		
		// ----------------------------------------------------------------
		// 内部関数定義
		//

		private void i_ChangeButtonPlayPause()
		{
			// Playボタンの文言チェンジ
			if(playing == t_playing.none)
			{
				btnPlayPause.Content = "Play";
			}
			else
			{
				btnPlayPause.Content = "Pause";
			}
			// This also re-enables the button that btnPlayPause_Click disabled.
			btnPlayPause.IsEnabled = true;
		}

		private void i_AddTime(int sign)
		{
			int deltaMilliSec;
			// The value is in ms, and unparsable text gives 0, so nothing moves. For example, 1000
			// with sign -1 moves every player back 1 s.
			int.TryParse(cbAddTime.Text, out deltaMilliSec);
			TimeSpan deltaTS = new TimeSpan(0, 0, 0, 0, sign * deltaMilliSec);

			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				TimeSpan now = m[i].Position;
				now = now.Add(deltaTS);
				try
				{
					// Clamping at zero lands a step back near the start on the beginning.
					if(now < TimeSpan.Zero) now = TimeSpan.Zero;
				}
				catch { }
				m[i].Position = now;
			}

			// SeekBar
			this.i_SeekBarUpdate();
		}

		// シークバーの更新
		private void i_SeekBarUpdate()
		{
			for(int i=0; i<MyCommon.WCOUNT; i++)
			{
				// Seek bars are refreshed after every player's position has changed.
				w[i].o_SeekBarUpdate();
			}
		}
	}
}
