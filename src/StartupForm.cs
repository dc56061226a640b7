using System;
using System.Drawing;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace Talvilio.Windows
{
	/// <summary>
	/// Main window: the game's site in the browser, the native welcome video over it and the
	/// Discord presence. It starts transparent; Program makes it opaque when the splash opens it.
	/// </summary>
	internal sealed class StartupForm : Form
	{
		readonly ChromiumWebBrowser _browser;
		// Typed as IDisposable so that this class loads where WPF, and so the overlay, can't.
		IDisposable _overlay;

		public StartupForm()
		{
			Text = "Talvilio";
			Opacity = 0;
			ClientSize = new Size(1280, 720);
			StartPosition = FormStartPosition.CenterScreen;

			_browser = new ChromiumWebBrowser(DiscordManager.GameUrl) { Dock = DockStyle.Fill };
			Controls.Add(_browser);

			// Under Mono the overlay's WPF types can't load; the window runs without it.
			try { AttachOverlay(); }
			catch (Exception) { }
		}

		void AttachOverlay()
		{
			// There is no HUD control; the overlay accepts null.
			var overlay = new NativeVideoOverlay(this, _browser, null);
			_overlay = overlay;
			overlay.Attach();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			DiscordManager.Initialize();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			DiscordManager.Shutdown();
			if (_overlay != null)
			{
				_overlay.Dispose();
				_overlay = null;
			}
			base.OnFormClosed(e);
		}
	}
}
