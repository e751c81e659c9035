using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;

namespace nuitrack
{
	class WirelessSkeletonTracker:SkeletonTracker
	{
		private SkeletonData skeletonBuffer;

		Socket client;
		SkeletonDataDecompressor decompressor=new SkeletonDataDecompressor();

		public WirelessSkeletonTracker():base()
		{
			((WirelessNuitrack)Nuitrack.impl).onUpdate+=nuitrackUpdate;
			
			Thread t=new Thread(updateThread);
			t.IsBackground=true;

			t.Start();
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

					byte[] size4=new byte[4];
					int nm=0;
					while(nm<4)
					{
						int received=client.Receive(size4,nm,4-nm,SocketFlags.None);
						if(received==0)throw new SocketException();
						nm+=received;
					}
					MemoryStream sa=new MemoryStream(size4);
					BinaryReader re=new BinaryReader(sa);
					
					Int32 numOfBytesSkeleton=re.ReadInt32();
					if(numOfBytesSkeleton<0)throw new SocketException();

					MemoryStream skeletonStream=new MemoryStream();
					byte[] chunk=new byte[Math.Min(numOfBytesSkeleton,65536)];
					nm=0;
					while(nm<numOfBytesSkeleton)
					{
						int received=client.Receive(chunk,0,Math.Min(chunk.Length,numOfBytesSkeleton-nm),SocketFlags.None);
						if(received==0)throw new SocketException();
						skeletonStream.Write(chunk,0,received);
						nm+=received;
					}
					byte[] dataCompressedSkeleton=skeletonStream.ToArray();
					SkeletonData sda=new SkeletonData();
					UInt64 x=0;
					decompressor.Decompress(ref dataCompressedSkeleton,out sda,out x);

					skeletonBuffer=sda;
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
			SkeletonData buffer=Interlocked.Exchange(ref skeletonBuffer,null);
			if(buffer!=null)
			{
				 skeletonData=buffer;
				
				SignalOnUpdate(skeletonData);
			}
		}
	}
}
