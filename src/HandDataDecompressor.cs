using System;

using System.IO;

namespace nuitrack
{
	/// @cond NODOC
	class HandDataDecompressor
	{
		public HandDataDecompressor()
		{

		}

		public void Decompress(ref byte[] bytes, out HandTrackerData data, out UInt64 timeStamp)
		{
			//Initialize null
			data = null;
			timeStamp = 0;

			//If input array is empty then break
			if (bytes.Length == 0)
			{
				return;
			}

			//Allocate new frame hand data
			data = new HandTrackerData();

			int count;
			using (MemoryStream memoryStream = new MemoryStream(bytes))
			using (CompressedReader reader = new CompressedReader(memoryStream))
			{
				// Read TimeStamp
				timeStamp = reader.ReadUInt64();
				data.Timestamp = timeStamp;

				// Read UserHands
				count = reader.ReadByte();

				//Allocate memory for hands
				data.UsersHands = new UserHands[count];

				for (int iterator = 0; iterator < count; iterator++)
				{
					//Read id of hands
					int user_id = reader.ReadByte();

					HandContent? left_hand = null;
					HandContent? right_hand = null;

					//Read packed valid flags and pointers of hands
					ValHands valHands = reader.ReadValHands();

					//if left hand valid
					if (valHands.left != 0)
					{
						//then read packed left hand
						PackedHand packedLeftHand = reader.ReadPackedHand();

						HandContent desktopLeftHand;
						packedLeftHand.fillHand(out desktopLeftHand);

						left_hand = desktopLeftHand;
					}

					//if right hand valid
					if (valHands.right != 0)
					{
						//then read packed right hand
						PackedHand packedRightHand = reader.ReadPackedHand();

						HandContent desktopRightHand;
						packedRightHand.fillHand(out desktopRightHand);

						right_hand = desktopRightHand;
					}

					//Write user hands in data array
					data.UsersHands[iterator] = new UserHands(user_id, left_hand, right_hand);
				}

			}

		}
	}
	/// @endcond
}
