/*
 * Receives skeleton frames from a remote host over TCP and publishes them through the tracker's
 * update signal. A background thread connects to port 8045, reads length-prefixed compressed
 * frames, decompresses them and stores the newest in skeletonBuffer. The WirelessNuitrack onUpdate
 * event then calls nuitrackUpdate, which takes that frame and signals it. The tracking-control
 * overrides are fixed stubs.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;

namespace nuitrack
{
	class WirelessSkeletonTracker:SkeletonTracker
	{
		/// <summary>
		/// Hand-off slot between the receive thread and nuitrackUpdate; null means no new frame.
		/// </summary>
		private SkeletonData skeletonBuffer;

		Socket client;
		SkeletonDataDecompressor decompressor=new SkeletonDataDecompressor();

		public WirelessSkeletonTracker():base()
		{
			((WirelessNuitrack)Nuitrack.impl).onUpdate+=nuitrackUpdate;
			
			// A background thread does not keep the process alive on exit.
			Thread thread=new Thread(updateThread);
			thread.IsBackground=true;

			thread.Start();
		}

		~WirelessSkeletonTracker()
		{
			
		}

		public override void SetNumActiveUsers(int numUsers) 
		{
		
		}

		public override bool IsAutoTracking()
		{ 
			return true;
		}

		public override void SetAutoTracking(bool tracking)
		{ 
			
		}

		public override bool IsTracking(int userID)
		{
			return true;
		}

		public override void StartTracking(int userID)
		{

		}

		public override void StopTracking(int userID)
		{
		 
		}

		double processingTime=0;
		public override float GetProcessingTime()
		{ 
			return (float)processingTime;
		}

		public void updateThread()
		{
			// After any failure the socket is closed and a new connection is attempted until
			// destroyed is set.
			while(!destroyed)
			try
			{
				IPAddress ipAddress = IPAddress.Parse(WirelessDepthSensor.getRemote());
				IPEndPoint remoteEP = new IPEndPoint(ipAddress, 8045);
				client=new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				client.SendTimeout=500;
				client.ReceiveTimeout=500;
				client.Connect(remoteEP);
				while(!destroyed)
				{

					byte[] lengthBytes=new byte[4];
					int receivedBytes=0;
					// Receive may return fewer bytes than asked; a return of 0 means the peer
					// closed.
					while(receivedBytes<4)
					{
						int received=client.Receive(lengthBytes,receivedBytes,4-receivedBytes,SocketFlags.None);
						if(received==0)throw new SocketException();
						receivedBytes+=received;
					}
					MemoryStream memoryStream=new MemoryStream(lengthBytes);
					BinaryReader reader=new BinaryReader(memoryStream);
					
					// BinaryReader reads little-endian, so bytes 10 00 00 00 give 16.
					Int32 numOfBytesSkeleton=reader.ReadInt32();
					if(numOfBytesSkeleton<0)throw new SocketException();

					MemoryStream skeletonStream=new MemoryStream();
					// Reads are capped at 65536 bytes, so a 100000-byte frame takes at least two
					// reads.
					byte[] chunk=new byte[Math.Min(numOfBytesSkeleton,65536)];
					receivedBytes=0;
					while(receivedBytes<numOfBytesSkeleton)
					{
						int received=client.Receive(chunk,0,Math.Min(chunk.Length,numOfBytesSkeleton-receivedBytes),SocketFlags.None);
						if(received==0)throw new SocketException();
						skeletonStream.Write(chunk,0,received);
						receivedBytes+=received;
					}
					byte[] dataCompressedSkeleton=skeletonStream.ToArray();
					SkeletonData data;
					UInt64 timestamp;
					decompressor.Decompress(ref dataCompressedSkeleton,out data,out timestamp);

					skeletonBuffer=data;
					perfInfo=perf.Tick();
				}
				
			
			}catch
			{
				if(client!=null)client.Close();
				System.Threading.Thread.Sleep(1000);
			}
			if(client!=null)client.Close();
			
		}
		public void nuitrackUpdate(UInt64 timestamp)
		{
			// Swapping in null makes each frame signal once, even when updates outpace frames.
			SkeletonData buffer=Interlocked.Exchange(ref skeletonBuffer,null);
			if(buffer!=null)
			{
				 skeletonData=buffer;
				
				SignalOnUpdate(skeletonData);
			}
		}
	}
}
