/*
 * Stand-in for the remote sensor of the wireless back end. It has no camera: it reads a scene
 * from a JSON file, packs it with the library's pack constructors (PackedStructs.cs) and serves
 * it on a loopback address, pushing a frame every 33 ms on the depth, user, skeleton, gesture
 * and hand ports, and answering each 1-byte request on the issues port with one frame.
 * A frame is a 4-byte little-endian length, then the payload that the module's decompressor reads.
 *
 * Usage: dotnet run --project stubs/WirelessSensor -- stubs/WirelessSensor/scene.json 127.0.0.1
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using nuitrack;

namespace WirelessSensor
{
	public class Scene
	{
		public int Rows, Cols;
		/// Rows x Cols depth values in mm.
		public ushort[] Depth;
		/// The label map: a string a row, a digit a pixel (0 no user).
		public string[] Labels;
		public Vector3 Floor, FloorNormal;
		public SceneUser[] Users;
		public Gesture[] Gestures;
		/// Global issue ids: 0 frame border, 1 occlusion.
		public int[] GlobalIssues;
	}

	public class SceneUser
	{
		public User User;
		/// Up to 19 joints; the wire carries 19 a skeleton, the rest are sent as joints of type None.
		public Joint[] Joints;
		public HandContent? LeftHand, RightHand;
		public nuitrack.issues.FrameBorderIssue FrameBorder;
		public bool Occluded;
	}

	public static class Frames
	{
		const int JOINTS_ON_WIRE = 19;

		static byte[] frame(UInt64 timestamp, Action<BinaryWriter> body)
		{
			MemoryStream stream = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(timestamp);
				body(writer);
			}
			return stream.ToArray();
		}

		public static byte[] Depth(Scene scene, UInt64 timestamp)
		{
			return frame(timestamp, w =>
			{
				// sent at full size: rows and cols, then the dense rows and cols
				for (int i = 0; i < 2; i++)
				{
					w.Write((short)scene.Rows);
					w.Write((short)scene.Cols);
				}
				foreach (ushort depth in scene.Depth)
				{
					w.Write(depth);
				}
			});
		}

		public static byte[] Users(Scene scene, UInt64 timestamp)
		{
			return frame(timestamp, w =>
			{
				PackedFloor floor = new PackedFloor(ref scene.Floor, ref scene.FloorNormal);
				w.Write(floor.x); w.Write(floor.y); w.Write(floor.z);
				w.Write(floor.nx); w.Write(floor.ny); w.Write(floor.nz);
				w.Write((byte)scene.Users.Length);
				foreach (SceneUser user in scene.Users)
				{
					PackedUser u = new PackedUser(ref user.User);
					w.Write(u.uid);
					w.Write(u.rx); w.Write(u.ry); w.Write(u.rz);
					w.Write(u.px); w.Write(u.py);
					w.Write(u.top); w.Write(u.bottom); w.Write(u.left); w.Write(u.right);
					w.Write(u.occ);
				}
				w.Write((short)scene.Labels.Length);
				w.Write((short)scene.Labels[0].Length);
				// each run of one label in a row: length 10 bits, x 10 bits, y 9 bits, label 3 bits
				for (int y = 0; y < scene.Labels.Length; y++)
				{
					string row = scene.Labels[y];
					for (int x = 0, end; x < row.Length; x = end)
					{
						for (end = x + 1; end < row.Length && row[end] == row[x]; end++) { }
						if (row[x] != '0')
						{
							w.Write((uint)((end - x) << 22 | x << 12 | y << 3 | (row[x] - '0')));
						}
					}
				}
			});
		}

		public static byte[] Skeletons(Scene scene, UInt64 timestamp)
		{
			return frame(timestamp, w =>
			{
				Joint none = new Joint();
				none.Orient.Matrix = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
				w.Write((byte)scene.Users.Length);
				foreach (SceneUser user in scene.Users)
				{
					w.Write((byte)user.User.ID);
					for (int i = 0; i < JOINTS_ON_WIRE; i++)
					{
						PackedJoint j = new PackedJoint(ref i < user.Joints.Length ? ref user.Joints[i] : ref none);
						w.Write(j.rx); w.Write(j.ry); w.Write(j.rz);
						w.Write(j.px); w.Write(j.py);
						w.Write(j.confidence); w.Write(j.jt);
						w.Write(j.qtr.qx); w.Write(j.qtr.qy); w.Write(j.qtr.qz); w.Write(j.qtr.qw);
					}
				}
			});
		}

		public static byte[] Gestures(Scene scene, UInt64 timestamp)
		{
			return frame(timestamp, w =>
			{
				w.Write((byte)scene.Gestures.Length);
				foreach (Gesture gesture in scene.Gestures)
				{
					w.Write((byte)gesture.UserID);
					w.Write((byte)gesture.Type);
				}
			});
		}

		public static byte[] Hands(Scene scene, UInt64 timestamp)
		{
			return frame(timestamp, w =>
			{
				w.Write((byte)scene.Users.Length);
				foreach (SceneUser user in scene.Users)
				{
					w.Write((byte)user.User.ID);
					// valid flags: left hand in bits 0-1, right hand in bits 4-5
					w.Write((byte)((user.LeftHand.HasValue ? 0x01 : 0) | (user.RightHand.HasValue ? 0x10 : 0)));
					foreach (HandContent? hand in new[] { user.LeftHand, user.RightHand })
					{
						if (hand.HasValue)
						{
							HandContent content = hand.Value;
							PackedHand h = new PackedHand(ref content);
							w.Write(h.click); w.Write(h.press); w.Write(h.x); w.Write(h.y);
						}
					}
				}
			});
		}

		public static byte[] Issues(Scene scene, UInt64 timestamp)
		{
			return frame(timestamp, w =>
			{
				w.Write((byte)scene.GlobalIssues.Length);
				foreach (int id in scene.GlobalIssues)
				{
					w.Write((byte)id);
				}
				MemoryStream userIssues = new MemoryStream();
				int count = 0;
				foreach (SceneUser user in scene.Users)
				{
					PackedFrameBorderIssue border = new PackedFrameBorderIssue(ref user.FrameBorder);
					if (border.left + border.right + border.top > 0)
					{
						userIssues.Write(new byte[] { (byte)user.User.ID, 0, (byte)(border.left | border.right << 2 | border.top << 4) });
						count++;
					}
					nuitrack.issues.OcclusionIssue occlusion = user.Occluded ? new nuitrack.issues.OcclusionIssue() : null;
					if (new PackedOcclusionIssue(ref occlusion).exist == 1)
					{
						userIssues.Write(new byte[] { (byte)user.User.ID, 1 });
						count++;
					}
				}
				w.Write((byte)count);
				w.Write(userIssues.ToArray());
			});
		}
	}

	static class Program
	{
		static void Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: WirelessSensor <scene.json> <loopback address>");
				Environment.Exit(2);
			}
			JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
			options.Converters.Add(new JsonStringEnumConverter());
			Scene scene = JsonSerializer.Deserialize<Scene>(File.ReadAllText(args[0]), options);
			IPAddress address = IPAddress.Parse(args[1]);

			serve(address, 8041, false, t => Frames.Depth(scene, t));
			serve(address, 8043, false, t => Frames.Users(scene, t));
			serve(address, 8045, false, t => Frames.Skeletons(scene, t));
			serve(address, 8047, false, t => Frames.Gestures(scene, t));
			serve(address, 8049, false, t => Frames.Hands(scene, t));
			serve(address, 8051, true, t => Frames.Issues(scene, t));
			Console.WriteLine("serving " + args[0] + " on " + address);
			Thread.Sleep(Timeout.Infinite);
		}

		static void serve(IPAddress address, int port, bool onRequest, Func<UInt64, byte[]> makeFrame)
		{
			TcpListener listener = new TcpListener(address, port);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					Socket client = listener.AcceptSocket();
					new Thread(() =>
					{
						try
						{
							byte[] request = new byte[1];
							while (!onRequest || client.Receive(request) == 1)
							{
								Thread.Sleep(33);
								byte[] payload = makeFrame((UInt64)(DateTime.UtcNow.Ticks / 10));
								client.Send(BitConverter.GetBytes(payload.Length));
								client.Send(payload);
							}
						}
						catch (SocketException) { }
						client.Close();
					}) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}
	}
}
