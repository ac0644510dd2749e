/*
 * Dialog that edits a ratio and closes with DialogResult true only when the text parses as a
 * positive number, which is stored in the public ratio field.
 */
using System.Windows;
using System.Windows.Controls;

namespace JimiPlayer
{
	/// <summary>
	/// Window4.xaml の相互作用ロジック
	/// </summary>
	public partial class Window4 : Window
	{
        public double ratio;

		public Window4(double ratio)
		{
			this.InitializeComponent();

            txtRatio.Text = ratio.ToString();
		}

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ratio = double.Parse(txtRatio.Text);
            }
            catch
            {
                this.ratio = 0;
            }
            if (ratio > 0)
            {
                DialogResult = true;
            }
        }
	}
}
