using System;
using System.Linq;

using System.IO;

namespace nuitrack
{
	/// @cond NODOC
	class SkeletonDataDecompressor
	{
		public SkeletonDataDecompressor()
		{

		}

		public void Decompress(ref byte[] bytes, out SkeletonData data, out UInt64 timeStamp)
		{
			//Initialize null
			data = null;
			timeStamp = 0;

			//If input array is empty then break
			if (bytes.Length == 0)
			{
				return;
			}

			//Allocate new frame skeleton data
			data = new SkeletonData();

			int count;
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			using (CompressedReader reader = new CompressedReader(memoryStream))
			{
				// Read TimeStamp
				timeStamp = reader.ReadUInt64();

				// Read Skeletons
				count = reader.ReadByte();

				//Write count of skeletons in Skeletons array
				data.NumUsers = count;

				//Allocate memory for skeletons
				data.Skeletons = new Skeleton[count];

				for (int iterator = 0; iterator < count; iterator++)
				{
					int user_id = reader.ReadByte();
					Joint[] joints = new Joint[25];

					//Read packed joints until read all joints from packets
					const int END_JOINT_TYPE = 19;
					for (int i = 0; i < END_JOINT_TYPE; i++)
					{
						//Read packed joint
						Joint joint; 
						PackedJoint packedJoint = reader.ReadPackedJoint();
						packedJoint.fillJoint(out joint);

						//and write his in joint array
						if (packedJoint.jt < joints.Length)
						{
							joints[packedJoint.jt] = joint;
						}
					}

					//Write user in data array
					data.Skeletons[iterator] = new Skeleton(user_id, joints);
				}

			}

		}
	}
	/// @endcond
}
