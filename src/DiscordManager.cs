/*
 * Keeps a Discord Rich Presence entry alive from the WinForms UI thread. Initialize starts two
 * timers. One pumps the client every 150 ms. The other calls TryConnect every 5 s, which builds a
 * new client unless the current one is initialized and has a presence set. The shared _presenceSet
 * flag is cleared by the failure and error events, which drives reconnection. Shutdown stops both
 * timers before clearing and disposing the client.
 */
using System.Windows.Forms;
using DiscordRPC;
using DiscordRPC.Events;
using DiscordRPC.Logging;

namespace Talvilio.Windows
{
	/// <summary>
	/// Discord Rich Presence manager for Tank55 game client.
	/// Handles automatic reconnection and widget display.
	/// </summary>
	internal static class DiscordManager
	{
		private const string AppId = "YOUR_DISCORD_APP_ID";
		internal const string GameUrl = "https://game.example/";

		/// <summary>Large image asset key</summary>
		private const string ImgKey = "avatar";
		private const string ImgText = "DDTankRaiz";

		/// <summary>How often to process the Discord IPC queue (ms)</summary>
		private const int InvokeMs = 150;

		/// <summary>How often to retry connection if Discord wasn't running (ms)</summary>
		private const int RetryMs = 5000;

		private static DiscordRpcClient _client;
		private static Timer _invokeTimer;
		private static Timer _retryTimer;
		private static bool _presenceSet;

		/// <summary>
		/// Initialize Discord RPC with automatic reconnection.
		/// </summary>
		public static void Initialize()
		{
			// Retry every 5 s. A tick does nothing once the client is initialized and a presence
			// was pushed, so it only rebuilds after something clears _presenceSet.
			_retryTimer = new Timer { Interval = RetryMs, Enabled = true };
			_retryTimer.Tick += (s, e) => TryConnect();

			_invokeTimer = new Timer { Interval = InvokeMs, Enabled = true };
			_invokeTimer.Tick += (s, e) =>
			{
				// Invoke pumps the client's queued messages on this UI-thread tick, which is where
				// OnReady, OnConnectionFailed and OnError run. Swallowing exceptions keeps them
				// out of the message loop.
				if (_client == null || _client.IsDisposed) return;
				try { _client.Invoke(); } catch { }
			};

			TryConnect();
		}

		/// <summary>
		/// Shutdown Discord RPC and cleanup resources.
		/// </summary>
		public static void Shutdown()
		{
			_invokeTimer?.Stop();
			_retryTimer?.Stop();

			if (_client != null && !_client.IsDisposed)
			{
				try
				{
					_client.ClearPresence();
					_client.Invoke();
				}
				catch { }

				_client.Dispose();
			}

			_client = null;
			_presenceSet = false;
		}

		/// <summary>
		/// Update Discord presence state.
		/// </summary>
		/// <param name="state">State message</param>
		public static void SetState(string state)
		{
			// The state is not stored. A call made before the client is ready is dropped, and
			// OnReady later pushes its own default text instead.
			if (_client == null || _client.IsDisposed || !_client.IsInitialized)
				return;

			PushPresence(state);
		}

		// ── Private ──────────────────────────────────────────────────────────

		private static void TryConnect()
		{
			if (_client != null && !_client.IsDisposed && _client.IsInitialized && _presenceSet)
				return;

			if (_client != null && !_client.IsDisposed)
			{
				try { _client.Dispose(); } catch { }
				_client = null;
			}

			try
			{
				_client = new DiscordRpcClient(AppId)
				{
					Logger = new NullLogger(),
					ShutdownOnly = false
				};

				_client.OnReady += (sender, e) =>
				{
					_presenceSet = false;
					PushPresence("No Lobby — pronto para a guerra");
				};

				_client.OnConnectionFailed += (sender, e) =>
				{
					_presenceSet = false;
				};

				_client.OnError += (sender, e) =>
				{
					_presenceSet = false;
				};

				// When Initialize fails, the client is disposed and left null, so the next retry
				// tick builds a new one.
				if (!_client.Initialize())
				{
					_client.Dispose();
					_client = null;
				}
			}
			catch
			{
				try { _client?.Dispose(); } catch { }
				_client = null;
			}
		}

		private static void PushPresence(string state)
		{
			if (_client == null || _client.IsDisposed) return;

			try
			{
				// Timestamps.Now makes each push restart the elapsed time shown, including every
				// SetState call.
				_client.SetPresence(new RichPresence
				{
					Details = "⚔️ Batalhas épicas te esperam!",
					State = state,
					Assets = new Assets
					{
						LargeImageKey = ImgKey,
						LargeImageText = ImgText
					},
					Timestamps = Timestamps.Now,
					Buttons = new DiscordRPC.Button[]
					{
						new DiscordRPC.Button { Label = "🎮  Jogar Agora!", Url = GameUrl }
					}
				});

				_presenceSet = true;
			}
			catch
			{
				_presenceSet = false;
			}
		}
	}
}
