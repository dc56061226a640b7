using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using DiscordIpc;
using Xunit;

// DiscordManager's state is static and WinForms is shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talvilio.Windows.Tests
{
	public class StartupTests
	{
		[Fact]
		public void MainShowsSplashThenOpaqueMainWindowAndReturnsWhenClosed()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", folder);
			var discord = new DiscordIpcServer(folder, TextWriter.Null);
			discord.Start();

			// Invoke passes no arguments, so Main must take no parameters.
			MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			Exception error = null;
			var thread = new Thread(() =>
			{
				// Main's exceptions come back wrapped in a TargetInvocationException and are kept
				// for the null check after the join.
				try { main.Invoke(null, null); }
				catch (Exception ex) { error = ex; }
			});
			// WinForms expects its UI thread to be a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

			StartupForm app = null;
			// Control.Invoke needs a created handle, so the wait covers both the form appearing
			// and its handle existing.
			Assert.True(SpinWait.SpinUntil(() => (app = Application.OpenForms.OfType<StartupForm>().FirstOrDefault()) != null && app.IsHandleCreated, 10000), "no main window");
			// Opacity and OpenForms are read on the UI thread that owns the forms.
			Assert.True(OnUiThread(app, () => app.Opacity == 0 && Application.OpenForms.OfType<SplashScreenForm>().Any()), "the splash shows over a hidden main window");

			// The splash's timer opens the main window after about two seconds, so ten seconds
			// leaves a wide margin.
			Assert.True(SpinWait.SpinUntil(() => OnUiThread(app, () => app.Opacity >= 1), 10000), "the main window never turned opaque");
			Assert.False(OnUiThread(app, () => Application.OpenForms.OfType<SplashScreenForm>().Any()), "the splash is still open");

			ChromiumWebBrowser browser = app.Controls.OfType<ChromiumWebBrowser>().Single();
			Assert.Equal(DiscordManager.GameUrl, browser.Address);
			Assert.Equal(DockStyle.Fill, browser.Dock);
			// StartupForm's OnLoad calls DiscordManager.Initialize, which is what makes this
			// presence appear.
			Assert.True(SpinWait.SpinUntil(() => discord.Activity != null, 10000), "the window did not start the Discord presence");

			// Close must run on the UI thread, so it is marshalled there with Invoke.
			app.Invoke((Action)app.Close);
			Assert.True(thread.Join(10000), "Main did not return after the main window closed");
			Assert.Null(error);
			// StartupForm's OnFormClosed calls DiscordManager.Shutdown, and the server clears the
			// presence once the client is gone.
			Assert.True(SpinWait.SpinUntil(() => discord.Activity == null, 5000), "closing the window did not shut Discord down");
			discord.Dispose();
			Directory.Delete(folder, true);
		}

		static bool OnUiThread(Control control, Func<bool> check)
		{
			return (bool)control.Invoke(check);
		}
	}
}
