using System;

using System.IO;

namespace nuitrack
{
	/// @cond NODOC
	class GestureDataDecompressor
	{
		public GestureDataDecompressor()
		{

		}

		public void Decompress(ref byte[] bytes, out GestureData data, out UInt64 timeStamp)
		{
			//Initialize null
			data = null;
			timeStamp = 0;

			//If input array is empty then break
			if (bytes.Length == 0)
			{
				return;
			}

			//Allocate new frame gesture data
			data = new GestureData();

			using (MemoryStream memoryStream = new MemoryStream(bytes))
			using (CompressedReader reader = new CompressedReader(memoryStream))
			{
				// Read TimeStamp
				timeStamp = reader.ReadUInt64();
				data.Timestamp = timeStamp;

				// Read Gestures
				int numGestures = reader.ReadByte();

				//Allocate memory for gestures
				data.Gestures = new Gesture[numGestures];

				for (int iterator = 0; iterator < numGestures; iterator++)
				{
					// read packed gesture
					Gesture gesture = new Gesture();
					gesture.UserID = reader.ReadByte();
					gesture.Type = (GestureType)reader.ReadByte();

					//Write gesture in data array
					data.Gestures[iterator] = gesture;
				}
			}

		}
	}
	/// @endcond
}
