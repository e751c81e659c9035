using System;

using System.IO;

namespace nuitrack
{
	/// @cond NODOC
	class DepthDataDecompressor
	{
		public DepthDataDecompressor()
		{

		}

		public void Decompress(ref byte[] bytes, out DepthFrame data, out UInt64 timeStamp)
		{
			//Initialize null
			data = null;
			timeStamp = 0;

			//If input array is empty then break
			if (bytes.Length == 0)
			{
				return;
			}

			//Allocate new frame depth data
			data = new DepthFrame();

			using (MemoryStream memoryStream = new MemoryStream(bytes))
			using (CompressedReader reader = new CompressedReader(memoryStream))
			{
				timeStamp = reader.ReadUInt64();

				Int16 rows = reader.ReadInt16();
				Int16 cols = reader.ReadInt16();

				int rows_dense = reader.ReadInt16();
				int cols_dense = reader.ReadInt16();

				// Read byte-wise data in dense format
				byte[] bytes_arr = reader.ReadBytes(rows * cols * 2); // two bytes per pixel

				data.Rows = rows_dense;
				data.Cols = cols_dense;
				data.Data = bytes_arr;
				
			}
		}
	}
	/// @endcond
}
