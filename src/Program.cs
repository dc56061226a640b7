/*
 * Shows the splash screen, then runs the startup form as the main message loop. The splash's Open
 * event raises the form's Opacity to reveal it.
 */
using System;

namespace Talvilio.Windows {
	static class Program {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

			SplashScreenForm splash = new SplashScreenForm();
			splash.Show();

			StartupForm app = new StartupForm();
			splash.Open += delegate {
				app.Opacity = 100;
			};

			System.Windows.Forms.Application.Run(app);
		}
	}
}
