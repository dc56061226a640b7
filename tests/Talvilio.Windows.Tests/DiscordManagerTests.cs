/*
 * Tests DiscordManager against a DiscordIpcServer that listens in a fresh temporary folder, with
 * XDG_RUNTIME_DIR pointed there so the presence package connects to it instead of a real client.
 * xUnit builds a new instance for each test, so every test gets its own folder, server and socket.
 * Dispose shuts DiscordManager down so the next test starts uninitialized, then stops the server
 * and removes the folder. Assertions poll the server's Activity while Pump keeps the message loop
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DiscordIpc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talvilio.Windows.Tests
{
	public class DiscordManagerTests : IDisposable
	{
		/// <summary>
		/// Both InitializeShowsDefaultPresence and InitializeRetriesUntilDiscordStarts expect
		/// Initialize to set this state.
		/// </summary>
		const string DefaultState = "No Lobby — pronto para a guerra";

		readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly StringWriter _output = new StringWriter();
		readonly DiscordIpcServer _discord;

		public DiscordManagerTests()
		{
			Directory.CreateDirectory(_folder);
			// Where the DiscordRichPresence package looks for the client's socket on Linux.
			Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", _folder);
			// Synchronized because the server's thread writes lines while the test thread reads
			// them through ToString.
			_discord = new DiscordIpcServer(_folder, TextWriter.Synchronized(_output));
		}

		public void Dispose()
		{
			DiscordManager.Shutdown();
			_discord.Dispose();
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void InitializeShowsDefaultPresenceSetStateChangesItAndShutdownClearsIt()
		{
			_discord.Start();
			DiscordManager.Initialize();

			// Ten seconds covers the connect, the handshake and the first SET_ACTIVITY round trip.
			Assert.True(Pump(() => _discord.Activity != null, 10000), "no presence arrived");
			JToken activity = _discord.Activity;
			Assert.Equal(DefaultState, (string)activity["state"]);
			Assert.Equal("⚔️ Batalhas épicas te esperam!", (string)activity["details"]);
			Assert.Equal("avatar", (string)activity["assets"]["large_image"]);
			Assert.Equal("DDTankRaiz", (string)activity["assets"]["large_text"]);
			Assert.Equal("🎮  Jogar Agora!", (string)activity["buttons"][0]["label"]);
			Assert.Equal(DiscordManager.GameUrl, (string)activity["buttons"][0]["url"]);

			DiscordManager.SetState("Em batalha");
			Assert.True(Pump(() => (string)_discord.Activity?["state"] == "Em batalha", 5000), "the state did not change");

			DiscordManager.Shutdown();
			Assert.True(Pump(() => _discord.Activity == null, 5000), "the presence was not cleared");
			// The server prints a line only when the presence changes, so this ending means the
			// clear was the last change it saw.
			Assert.EndsWith("presence cleared" + Environment.NewLine, _output.ToString());
		}

		[Fact]
		public void SetStateBeforeInitializeIsDroppedWithoutError()
		{
			_discord.Start();
			DiscordManager.SetState("Em batalha");

			// The condition is never true, so this always pumps for the full 500 ms, giving a
			// queued update time to arrive; the result is ignored.
			Pump(() => false, 500);
			Assert.Null(_discord.Activity);
			// An empty log also rules out a "connection lost" line, not just a presence line.
			Assert.Equal("", _output.ToString());
		}

		[Fact]
		public void InitializeRetriesUntilDiscordStarts()
		{
			// Nothing listens yet: DiscordManager must keep retrying until the server starts a
			// second later, hence the longer 15-second wait.
			DiscordManager.Initialize();
			Pump(() => false, 1000);
			_discord.Start();

			Assert.True(Pump(() => _discord.Activity != null, 15000), "the presence never arrived after Discord started");
			Assert.Equal(DefaultState, (string)_discord.Activity["state"]);
		}

		// Runs the WinForms message loop, which drives DiscordManager's timers.
		static bool Pump(Func<bool> done, int timeoutMs)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				// The condition is checked before each pass, so one that is already true returns
				// true without pumping.
				if (clock.ElapsedMilliseconds > timeoutMs) return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}
	}
}
