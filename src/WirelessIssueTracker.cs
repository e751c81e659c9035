/*
 * Receives issue frames from the remote sensor over TCP and passes them to listeners on the main
 * update. The constructor subscribes to the update event, connects and starts a background thread.
 * In each round, the thread sends a one-byte request, reads a 4-byte length and then that many
 * payload bytes, decodes them and stores the result in issueBuffer. The update handler swaps that
 * buffer out, so each frame is raised at most once, and a frame that arrives before the last one
 * was taken replaces it.
 */
using System;
using System.Linq;

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace nuitrack
{
	/// @cond NODOC
	internal class WirelessIssueTracker : IssueTracker
	{

		Socket client;
		nuitrack.issues.IssuesData issueBuffer = null;

		IssuesDataDecompressor decompressor = new IssuesDataDecompressor();

		public WirelessIssueTracker()
		{
			((WirelessNuitrack)Nuitrack.impl).onUpdate += nuitrackUpdate;

			//Connect to server 
			var host = IPAddress.Parse(WirelessDepthSensor.getRemote());
			// The issues service listens on port 8051 of the sensor host.
			var endPoint = new IPEndPoint(host, 8051);
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			client.Connect(endPoint);

			//Read issues data from TCP stream
			var thread = new Thread(new ThreadStart(updateThread));
			thread.IsBackground = true;
			thread.Start();
		}

		public void updateThread()
		{
			while (!destroyed)
			{
				byte[] empty = new byte[1];
				client.Send(empty);

				byte[] lengthBytes = new byte[4];
				int receivedBytes = 0;
				while (receivedBytes < 4)
				{
					// Receive may return fewer bytes than asked for, so the loop repeats; zero
					// means the peer closed, and the thread ends.
					int received = client.Receive(lengthBytes, receivedBytes, 4 - receivedBytes, SocketFlags.None);
					if (received == 0)
					{
						client.Close();
						return;
					}
					receivedBytes += received;
				}
				MemoryStream memoryStream = new MemoryStream(lengthBytes);
				BinaryReader reader = new BinaryReader(memoryStream);
				// BinaryReader reads the length prefix as little-endian.
				int length = reader.ReadInt32();
				if (length < 0)
				{
					throw new InvalidDataException("Invalid issues data length: " + length);
				}

				byte[] data = new byte[length];
				receivedBytes = 0;
				while (receivedBytes < length)
				{
					int received = client.Receive(data, receivedBytes, length - receivedBytes, SocketFlags.None);
					if (received == 0)
					{
						client.Close();
						return;
					}
					receivedBytes += received;
				}

				WirelessIssuesData issueData = null;
				UInt64 timestamp = 0;
				decompressor.Decompress(ref data, out issueData, out timestamp);

				issueBuffer = issueData;
				perfInfo = perf.Tick();
			}
			client.Close();
		}

		public void nuitrackUpdate(UInt64 timestamp)
		{
			// Taking the buffer and leaving null stops the same frame from being raised again.
			nuitrack.issues.IssuesData buffer = Interlocked.Exchange(ref issueBuffer, null);
			if (buffer != null)
			{
				issuesData = buffer;
				SignalOnUpdate(issuesData);
			}
			
		}

		public override float GetProcessingTime()
		{
			return 0;
		}
	}
	/// @endcond
}
