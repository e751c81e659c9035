/*
 * Implements the back end for a remote sensor that streams module data over TCP. Init and Run do
 * nothing. Each module's constructor starts a WirelessStream, whose background thread connects to
 * that module's port at the address given to Nuitrack.Init and keeps the newest decoded frame.
 * Every Update raises onUpdate, and each stream's handler then hands its pending frame, if any, to
 * its module on the calling thread. Release destroys the modules, which ends their receive loops,
 * and drops all handlers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace nuitrack
{
	/// @cond NODOC
	/// The back end of a remote sensor: each module reads its own TCP port of the sensor and
	/// delivers the newest frame on Update.
	class WirelessNuitrack : NuitrackImpl
	{
		public event Action<UInt64> onUpdate;
		public readonly string remote;

		public WirelessNuitrack(string remote) { this.remote = remote; }

		public override void Init() { }
		public override void Run() { }
		/// <summary>
		/// Ticks are 100 ns, so dividing by 10 passes the current UTC time in microseconds.
		/// </summary>
		public override void Update() { onUpdate?.Invoke((UInt64)(DateTime.UtcNow.Ticks / 10)); }
		/// <summary>
		/// Delivers to every stream, not just the given module, and never waits for a new frame.
		/// </summary>
		public override void Update(Module module) { Update(); }
		public override void WaitUpdate(Module module) { Update(); }
		public override void Release()
		{
			base.Release();
			// With the handlers dropped, later Update calls deliver nothing, even from frames
			// still being received.
			onUpdate = null;
		}
		// The wire carries no configuration.
		public override void SetConfigValue(string key, string value) { }
		public override string GetConfigValue(string key) { return ""; }

		public override DepthSensor CreateDepthSensor() { return add(new WirelessDepthSensor()); }
		public override UserTracker CreateUserTracker() { return add(new WirelessUserTracker()); }
		public override SkeletonTracker CreateSkeletonTracker() { return add(new WirelessSkeletonTracker()); }
		public override GestureRecognizer CreateGestureRecognizer() { return add(new WirelessGestureRecognizer()); }
		public override HandTracker CreateHandTracker() { return add(new WirelessHandTracker()); }
		public override IssueTracker CreateIssueTracker() { return add(new WirelessIssueTracker()); }
	}

	delegate void Decompress<T>(ref byte[] bytes, out T data, out UInt64 timeStamp);

	/// Receives the length-prefixed frames of one port on a background thread, reconnecting when
	/// the stream breaks, until its module is destroyed, and hands the newest decompressed frame
	/// and its timestamp to its module on Update.
	class WirelessStream<T> where T : class
	{
		/// <summary>
		/// Holds only the newest undelivered frame; a frame received before the previous one was
		/// delivered overwrites it.
		/// </summary>
		Tuple<T, UInt64> buffer;

		public WirelessStream(Module module, int port, Decompress<T> decompress, Action<T, UInt64> deliver)
		{
			((WirelessNuitrack)Nuitrack.impl).onUpdate += timestamp =>
			{
				// Takes and clears the pending frame atomically, so each frame is delivered at
				// most once and an Update with nothing new delivers nothing.
				Tuple<T, UInt64> frame = Interlocked.Exchange(ref buffer, null);
				if (frame != null)
				{
					deliver(frame.Item1, frame.Item2);
				}
			};
			// This thread and the onUpdate handler keep the stream object reachable; the module
			// holds no reference to it.
			Thread thread = new Thread(() => receive(module, port, decompress));
			thread.IsBackground = true;
			thread.Start();
		}

		void receive(Module module, int port, Decompress<T> decompress)
		{
			while (!module.destroyed)
			{
				try
				{
					using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
					{
						// A receive that waits more than 500 ms throws, which drops the connection
						// and reconnects after the one-second pause; this also lets the loop check
						// destroyed when no data arrives.
						client.ReceiveTimeout = 500;
						// The address is parsed as an IP literal on every attempt, so a malformed
						// one fails inside the try and is retried each second.
						client.Connect(new IPEndPoint(IPAddress.Parse(WirelessDepthSensor.getRemote()), port));
						while (!module.destroyed)
						{
							// Each frame is a four-byte length in the machine's byte order
							// followed by that many payload bytes; a length of 0 passes an empty
							// array to the decompressor.
							int length = BitConverter.ToInt32(read(client, 4), 0);
							if (length < 0)
							{
								throw new InvalidDataException("Invalid frame length: " + length);
							}
							byte[] bytes = read(client, length);
							T data;
							UInt64 timeStamp;
							decompress(ref bytes, out data, out timeStamp);
							buffer = Tuple.Create(data, timeStamp);
							module.perfInfo = module.perf.Tick();
						}
					}
				}
				catch
				{
					// Any failure, from connect, read or decompress, closes the socket through
					// using and waits a second before the next attempt.
					Thread.Sleep(1000);
				}
			}
		}

		static byte[] read(Socket client, int length)
		{
			byte[] bytes = new byte[length];
			// Calls Receive until all requested bytes have arrived; e.g. a 10-byte request met by
			// 6 and then 4 bytes ends after two calls.
			for (int received = 0; received < length; )
			{
				int count = client.Receive(bytes, received, length - received, SocketFlags.None);
				// Zero bytes means the peer closed the connection, so the partial frame is
				// abandoned.
				if (count == 0)
				{
					throw new SocketException();
				}
				received += count;
			}
			return bytes;
		}
	}

	// What the wire doesn't carry (mirror, conversions, output mode, control status, new and lost
	// users) is answered with fixed values, as WirelessSkeletonTracker does for its tracking controls.

	class WirelessDepthSensor : DepthSensor
	{
		public WirelessDepthSensor()
		{
			// Depth frames come from port 8041; the decoded timestamp is written into the frame
			// before the frame is cached and raised.
			new WirelessStream<DepthFrame>(this, 8041, new DepthDataDecompressor().Decompress, (frame, timestamp) =>
			{
				frame.Timestamp = timestamp;
				SignalOnUpdate(depthFrame = frame);
			});
		}

		/// <summary>
		/// Every stream calls this, and the cast succeeds only while Nuitrack.impl is the wireless
		/// back end.
		/// </summary>
		public static string getRemote() { return ((WirelessNuitrack)Nuitrack.impl).remote; }

		public override OutputMode GetOutputMode() { return new OutputMode(); }
		public override Vector3 ConvertProjToRealCoords(int x, int y, ushort depth) { return new Vector3(); }
		public override Vector3 ConvertProjToRealCoords(Vector3 p) { return new Vector3(); }
		public override Vector3 ConvertRealToProjCoords(float x, float y, float z) { return new Vector3(); }
		public override Vector3 ConvertRealToProjCoords(Vector3 p) { return new Vector3(); }
		public override bool IsMirror() { return false; }
		public override void SetMirror(bool mirror) { }
	}

	class WirelessUserTracker : UserTracker
	{
		public WirelessUserTracker()
		{
			new WirelessStream<UserFrame>(this, 8043, new SegmentationDataDecompressor().Decompress, (frame, timestamp) =>
			{
				frame.Timestamp = timestamp;
				SignalOnUpdate(userFrame = frame);
			});
		}

		public override float GetProcessingTime() { return 0; }
	}

	class WirelessGestureRecognizer : GestureRecognizer
	{
		public WirelessGestureRecognizer()
		{
			new WirelessStream<GestureData>(this, 8047, new GestureDataDecompressor().Decompress, (data, timestamp) => SignalOnUpdate(data));
		}

		public override void SetControlStatus(bool status) { }
		public override float GetProcessingTime() { return 0; }
	}

	class WirelessHandTracker : HandTracker
	{
		public WirelessHandTracker()
		{
			new WirelessStream<HandTrackerData>(this, 8049, new HandDataDecompressor().Decompress, (data, timestamp) => SignalOnUpdate(data));
		}

		public override float GetProcessingTime() { return 0; }
	}
	/// @endcond
}
