using System;

using System.IO;

namespace nuitrack
{
	/// @cond NODOC
	class SegmentationDataDecompressor
	{
		public SegmentationDataDecompressor()
		{

		}

		public void Decompress(ref byte[] bytes, out UserFrame data, out UInt64 timeStamp)
		{
			//Initialize null
			data = null;
			timeStamp = 0;

			//If input array is empty then break
			if (bytes.Length == 0)
			{
				return;
			}

			//Allocate new frame user data
			data = new UserFrame();

			int count;
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			using (CompressedReader reader = new CompressedReader(memoryStream))
			{
				// Read TimeStamp
				timeStamp = reader.ReadUInt64();

				// Read Floor
				PackedFloor packedFloor = reader.ReadPackedFloor();

				Vector3 floor;
				Vector3 floorNormal;

				packedFloor.fillFloor(out floor, out floorNormal);
				data.Floor = floor;
				data.FloorNormal = floorNormal;

				// Read Users
				count = reader.ReadByte();

				//Write count of users in Users array
				data.NumUsers = count;

				//Allocate memory for users
				data.Users = new User[count];

				for (int iterator = 0; iterator < count; iterator++)
				{
					//Read packed user
					User user;
					PackedUser packedUser = reader.ReadPackedUser();
					packedUser.fillUser(out user);

					//Write user in data array
					data.Users[iterator] = user;
				}

				// Read Labels
				int rows = reader.ReadInt16();
				int cols = reader.ReadInt16();

				// Read packed dense map of segmentation
				byte[] label_map = reader.ReadPackedLabelMap(rows, cols);

				//Write rows and cols dimensions
				data.Rows = rows;
				data.Cols = cols;

				//Write label_map e.g dense frame after frame decompression 
				data.Data = label_map;
				
			}

		}
	}
	/// @endcond
}
