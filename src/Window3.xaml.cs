using System.Windows;
using System.Windows.Controls;

namespace JimiPlayer
{
	/// <summary>
	/// Window3.xaml の相互作用ロジック
	/// </summary>
	public partial class Window3 : Window
	{
        public double ratio;

		public Window3(double ratio)
		{
			this.InitializeComponent();

			txtWidth.Text = "1";
            // A zero or negative ratio falls back to 9/16.
            if (ratio > 0)
            {
                txtHeight.Text = ratio.ToString();
            }
            else
            {
                txtHeight.Text = (9.0 / 16.0).ToString();
            }
		}

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The ratio is height divided by width. Bad input gives 0.
                ratio = double.Parse(txtHeight.Text) / double.Parse(txtWidth.Text);
            }
            catch
            {
                ratio = 0;
            }
            // The dialog stays open unless the ratio is positive and finite (a zero width gives
            // infinity).
            if (ratio > 0 && !double.IsInfinity(ratio))
            {
                DialogResult = true;
            }
        }
	}
}
