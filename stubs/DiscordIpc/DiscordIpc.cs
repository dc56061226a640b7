// Stand-in for the Discord client, which is a host program that can't run here. It listens on
// <folder>/discord-ipc-0, where the DiscordRichPresence package looks on Linux, answers the
// handshake, SET_ACTIVITY and ping frames that DiscordManager makes the package send, keeps the
// current presence and prints a line each time it changes.
// Usage: mono DiscordIpc.exe <folder>
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DiscordIpc
{
	public sealed class DiscordIpcServer : IDisposable
	{
		const int OpHandshake = 0, OpFrame = 1, OpClose = 2, OpPing = 3, OpPong = 4;

		readonly string _path;
		readonly TextWriter _output;
		readonly Thread _thread;
		readonly object _lock = new object();
		NamedPipeServerStream _pipe;
		JToken _activity;
		volatile bool _stopped;

		public DiscordIpcServer(string folder, TextWriter output)
		{
			_path = Path.Combine(folder, "discord-ipc-0");
			_output = output;
			_thread = new Thread(Listen) { IsBackground = true, Name = "discord-ipc" };
		}

		/// <summary>The activity that the client set last; null when the presence is clear.</summary>
		public JToken Activity
		{
			get { lock (_lock) return _activity; }
		}

		public void Start()
		{
			if (File.Exists(_path)) File.Delete(_path);
			_thread.Start();
		}

		void Listen()
		{
			while (!_stopped)
			{
				using (var pipe = new NamedPipeServerStream(_path, PipeDirection.InOut, 1))
				{
					_pipe = pipe;
					try
					{
						pipe.WaitForConnection();
						Serve(pipe);
					}
					catch (Exception ex) when (!_stopped) { _output.WriteLine("connection lost: " + ex.Message); }
					catch (Exception) { }
				}
				_pipe = null;
				// Discord clears the presence when its client goes away.
				SetActivity(null);
			}
		}

		void Serve(Stream pipe)
		{
			while (!_stopped)
			{
				byte[] header = ReadExactly(pipe, 8);
				if (header == null) return;
				int op = BitConverter.ToInt32(header, 0);
				byte[] payload = ReadExactly(pipe, BitConverter.ToInt32(header, 4));
				if (payload == null) return;

				switch (op)
				{
					// The handshake payload is not read, so any client id is accepted, unlike
					// Discord, which closes the connection for an invalid one.
					case OpHandshake:
						Write(pipe, OpFrame, new JObject
						{
							["cmd"] = "DISPATCH",
							["evt"] = "READY",
							["data"] = new JObject
							{
								["v"] = 1,
								// The package reads the user's avatar host from the config.
								["config"] = new JObject { ["cdn_host"] = "localhost", ["api_endpoint"] = "//localhost/api", ["environment"] = "production" },
								["user"] = new JObject { ["id"] = "1", ["username"] = "stand-in", ["discriminator"] = "0001" }
							}
						});
						break;
					case OpFrame:
						JObject frame = JObject.Parse(Encoding.UTF8.GetString(payload));
						// Any other command is ignored with no reply here, whereas the Discord
						// client answers each command frame it receives.
						if ((string)frame["cmd"] != "SET_ACTIVITY") break;
						JToken activity = frame["args"]?["activity"];
						SetActivity(activity);
						Write(pipe, OpFrame, new JObject
						{
							["cmd"] = "SET_ACTIVITY",
							["nonce"] = frame["nonce"],
							["evt"] = null,
							["data"] = activity ?? JValue.CreateNull()
						});
						break;
					case OpClose:
						return;
					case OpPing:
						WriteFrame(pipe, OpPong, payload);
						break;
				}
			}
		}

		void SetActivity(JToken activity)
		{
			if (activity != null && activity.Type == JTokenType.Null) activity = null;
			lock (_lock)
			{
				if (JToken.DeepEquals(activity, _activity)) return;
				_activity = activity;
			}
			_output.WriteLine(activity == null ? "presence cleared" : "presence: " + activity.ToString(Formatting.None));
		}

		static byte[] ReadExactly(Stream stream, int count)
		{
			var buffer = new byte[count];
			for (int read = 0; read < count;)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0) return null;
				read += n;
			}
			return buffer;
		}

		static void Write(Stream stream, int op, JObject message)
		{
			WriteFrame(stream, op, Encoding.UTF8.GetBytes(message.ToString(Formatting.None)));
		}

		static void WriteFrame(Stream stream, int op, byte[] payload)
		{
			var frame = new byte[8 + payload.Length];
			BitConverter.GetBytes(op).CopyTo(frame, 0);
			BitConverter.GetBytes(payload.Length).CopyTo(frame, 4);
			payload.CopyTo(frame, 8);
			stream.Write(frame, 0, frame.Length);
			stream.Flush();
		}

		public void Dispose()
		{
			_stopped = true;
			try { _pipe?.Dispose(); } catch { }
			_thread.Join(2000);
			try { File.Delete(_path); } catch { }
		}

		static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: DiscordIpc.exe <folder>");
				Environment.Exit(2);
			}
			var server = new DiscordIpcServer(args[0], Console.Out);
			server.Start();
			Console.WriteLine("listening on " + Path.Combine(args[0], "discord-ipc-0"));
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
