using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talvilio.Windows
{
	/// <summary>
	/// Splash shown while the main window loads hidden. It raises Open once after a short
	/// display time, then closes itself.
	/// </summary>
	internal sealed class SplashScreenForm : Form
	{
		const int DisplayMs = 2000;

		readonly Timer _timer;

		public event EventHandler Open;

		public SplashScreenForm()
		{
			Bitmap picture = Resources.DDTankMeash;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			ClientSize = picture.Size;
			BackgroundImage = picture;

			_timer = new Timer { Interval = DisplayMs };
			_timer.Tick += delegate
			{
				_timer.Stop();
				Open?.Invoke(this, EventArgs.Empty);
				Close();
			};
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			_timer.Start();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) _timer.Dispose();
			base.Dispose(disposing);
		}
	}
}
