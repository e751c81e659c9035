/*
 * Converts binary records into tracking types and back. CompressedReader, a BinaryReader over a
 * memory stream, reads each record's fields in a fixed order into small Packed classes. The
 * decompressors call these reads in the order the stream lays the records out, then call each
 * class's fill method; the ref constructors do the reverse packing. Packing quantizes values: unit
 * components are scaled by 127 into signed bytes, normalized values by 255, 8191 or 65535, and
 * real coordinates are truncated to whole Int16 values, so a round trip loses precision.
 * Segmentation labels arrive as run-length lines that ReadPackedLabelMap expands into a dense
 * buffer with two bytes per pixel.
 */
using System;
using System.Linq;

using System.IO;

namespace nuitrack
{
	/// @cond NODOC

	class CompressedReader : BinaryReader
	{
		public CompressedReader(MemoryStream stream) : base(stream) { }

		/// <summary>
		/// Reads a 9-byte record: three Int16 floor point coordinates, then three signed bytes of
		/// the normal that fillFloor divides by 127.
		/// </summary>
		public PackedFloor ReadPackedFloor()
		{
			PackedFloor result = new PackedFloor();

			result.x = ReadInt16();
			result.y = ReadInt16();
			result.z = ReadInt16();

			result.nx = ReadSByte();
			result.ny = ReadSByte();
			result.nz = ReadSByte();

			return result;
		}

		/// <summary>
		/// Reads a 16-byte joint record; there is no framing, so if the field order here differs
		/// from the writer's, this joint and every later field in the stream are misread.
		/// </summary>
		public PackedJoint ReadPackedJoint()
		{
			PackedJoint result = new PackedJoint();

			result.rx = ReadInt16();
			result.ry = ReadInt16();
			result.rz = ReadInt16();

			result.px = ReadInt16();
			result.py = ReadInt16();

			result.confidence = ReadByte();
			result.jt = ReadByte();

			result.qtr.qx = ReadSByte();
			result.qtr.qy = ReadSByte();
			result.qtr.qz = ReadSByte();
			result.qtr.qw = ReadSByte();

			return result;
		}

		/// <summary>
		/// Reads a 14-byte user record; unlike joints, the projected position uses one byte per
		/// axis.
		/// </summary>
		public PackedUser ReadPackedUser()
		{
			PackedUser result = new PackedUser();

			result.uid = ReadByte();

			result.rx = ReadInt16();
			result.ry = ReadInt16();
			result.rz = ReadInt16();

			result.px = ReadByte();
			result.py = ReadByte();

			result.top = ReadByte();
			result.bottom = ReadByte();
			result.left = ReadByte();
			result.right = ReadByte();

			result.occ = ReadByte();

			return result;
		}

		/// <summary>
		/// Bits are taken from the low end of each 4-byte value: label bits 0-2, y bits 3-11, x
		/// bits 12-21, length bits 22-31. For example, label 1, y 2, x 5, length 3 packs to
		/// 12603409, and the shifts and masks below recover 1, 2, 5 and 3.
		/// </summary>
		private CompressedLine[] getFromByteArray(ref byte[] byteArray)
		{
			// Integer division drops any one to three trailing bytes that cannot form a full
			// block.
			CompressedLine[] array_line = new CompressedLine[byteArray.Length / 4];

			// Block size is 4 byte (Little endian format)
			// 10 bits (from 22 bit to 31 bit) - length
			//  9 bits (13 bit to 21 bit) - y
			// 10 bits ( 3 bit to 12 bit) - x
			//  3 bits ( 0 bit to  2 bit) - label
			int idx = 0;
			for (int i = 0; i < array_line.Length; i++)
			{
				CompressedLine compress_line = new CompressedLine();
				uint val = BitConverter.ToUInt32(byteArray, idx);
				idx += 4;

				//Extract the fields from packed struct
				compress_line.label = (byte)(val & 0x7);
				val >>= 3;
				compress_line.y = (UInt16)(val & 0x1ff);
				val >>= 9;
				compress_line.x = (UInt16)(val & 0x3ff);
				val >>= 10;
				// After 22 bits are shifted out only 10 remain, so no mask is needed.
				compress_line.length = (UInt16)(val);

				array_line[i] = compress_line;
			}

			return (array_line);
		}

		/// <summary>
		/// Consumes every remaining byte of the stream, so it must be the last read on this reader.
		/// </summary>
		public byte[] ReadPackedLabelMap(int rows, int cols)
		{
			const int pixel_size = 2; // two bytes per pixel
			
			// allocate dense mask
			byte[] dense_mask = new byte[rows * cols * pixel_size];

			// read packed data
			byte[] byte_array = ReadBytes((int)(this.BaseStream.Length - this.BaseStream.Position));

			// Input: from packed array of bytes
			// Output: packed array of elements compress line (struct CompressLine)
			CompressedLine[] array_line = getFromByteArray(ref byte_array);

			//fill array of image with compress line data (each element - 1 pixel)
			foreach (CompressedLine compressLine in array_line)
			{
				//calculate start index (with byte offset)
				int iterator = (compressLine.y * cols + compressLine.x) * pixel_size;

				//calculate end index (with byte offset)
				int iterator_end = iterator + compressLine.length * pixel_size;

				//keep the line inside the dense mask
				if (iterator < 0)
				{
					// A negative start can arise only when cols is negative; such a line is
					// dropped.
					continue;
				}
				if (iterator_end > dense_mask.Length)
				{
					// A line running past the buffer end is truncated instead of raising an index
					// error.
					iterator_end = dense_mask.Length;
				}

				//fill array data (byte offset equal a 2 byte)
				while (iterator < iterator_end)
				{
					// Only the first byte of each two-byte pixel gets the label, and the second
					// stays zero. Where lines overlap, the later line wins.
					dense_mask[iterator] = compressLine.label;
					iterator += pixel_size;
				}
			}

			return (dense_mask);
		}

		/// <summary>
		/// Splits one byte into four 2-bit fields, each 0 to 3: bits 0-1 left, 2-3 left pointer,
		/// 4-5 right, 6-7 right pointer. For example, 0x31 gives left 1, right 3 and both pointers
		/// 0.
		/// </summary>
		public ValHands ReadValHands()
		{
			ValHands result = new ValHands();

			//Masking first byte of val_hands
			byte val_hands = ReadByte();

			//left hand
			result.left = (byte)(val_hands & 0x03);
			//left hand pointer
			result.leftPointer = (byte)(val_hands & 0x0C);
			// Each mask keeps the field in place, and the shift moves it down to the range 0 to 3.
			result.leftPointer = (byte)(result.leftPointer >> 2);

			//right hand
			result.right = (byte)(val_hands & 0x30);
			result.right = (byte)(result.right >> 4);
			//right hand pointer
			result.rightPointer = (byte)(val_hands & 0xC0);
			result.rightPointer = (byte)(result.rightPointer >> 6);

			return (result);
		}

		/// <summary>
		/// Reads a 7-byte hand record: the click byte, then three UInt16 values.
		/// </summary>
		public PackedHand ReadPackedHand()
		{
			PackedHand result = new PackedHand();

			result.click = ReadByte();
			result.press = ReadUInt16();
			result.x = ReadUInt16();
			result.y = ReadUInt16();

			return (result);
		}

		/// <summary>
		/// Uses bits 0-1 for left, 2-3 for right and 4-5 for top; bits 6-7 are not read.
		/// </summary>
		public PackedFrameBorderIssue ReadPackedFrameBorderIssue()
		{
			PackedFrameBorderIssue result = new PackedFrameBorderIssue();

			//Masking first byte of frame border issue
			byte val_issue = ReadByte();

			result.left  = (byte)(val_issue & 0x03);
			result.right = (byte)(val_issue & 0x0C);
			result.right = (byte)(result.right >> 2);
			result.top   = (byte)(val_issue & 0x30);
			result.top   = (byte)(result.top >> 4);

			return (result);
		}

		/// <summary>
		/// Holds one decoded run: y is at most 511, and x and length are each at most 1023.
		/// </summary>
		class CompressedLine
		{
			public byte label;
			public UInt16 y;
			public UInt16 x; 
			public UInt16 length;
			public CompressedLine()
			{
				label = 0;
				y = 0;
				x = 0;
				length = 0; 
			}
		} ;

	}

	/// <summary>
	/// Stores a rotation as four components in units of 1/127, so each component lies in about -1
	/// to 1.
	/// </summary>
	class Quaternion
	{
		public SByte qx;
		public SByte qy;
		public SByte qz;
		public SByte qw;

		public Quaternion() { }

		/// <summary>
		/// The matrix is read row by row, with index row*3+col. Each component's magnitude comes
		/// from the diagonal, and Math.Max keeps rounding from passing a negative value to Sqrt.
		/// The sign comes from the difference of the mirrored off-diagonal pair, and w is never
		/// negative. The identity matrix gives qx, qy and qz of 0 and qw of 127.
		/// </summary>
		public Quaternion(ref Orientation orient)
		{
			float qX = (float)(Math.Sqrt(Math.Max(0, 1 + orient.Matrix[0] - orient.Matrix[4] - orient.Matrix[8])) * 0.5);
			float qY = (float)(Math.Sqrt(Math.Max(0, 1 - orient.Matrix[0] + orient.Matrix[4] - orient.Matrix[8])) * 0.5);
			float qZ = (float)(Math.Sqrt(Math.Max(0, 1 - orient.Matrix[0] - orient.Matrix[4] + orient.Matrix[8])) * 0.5);
			// Correct sign of Quaternion - components from rotation matrix
			if (orient.Matrix[7] < orient.Matrix[5])
			{
				qX *= -1.0f;
			}
			if (orient.Matrix[2] < orient.Matrix[6])
			{
				qY *= -1.0f;
			}
			if (orient.Matrix[3] < orient.Matrix[1])
			{
				qZ *= -1.0f;
			}

			qx = (SByte)(qX * 127);
			qy = (SByte)(qY * 127);
			qz = (SByte)(qZ * 127);
			qw = (SByte)(Math.Sqrt(Math.Max(0, 1 + orient.Matrix[0] + orient.Matrix[4] + orient.Matrix[8])) * 0.5 * 127);

		}

		/// <summary>
		/// Quantization leaves the components off unit length, so dividing by their squared sum s
		/// rescales the matrix. For example, qw 127 with the other components 0 gives s 1 and the
		/// identity matrix.
		/// </summary>
		public void fillOrient(out Orientation orient)
		{
			orient = new Orientation();

			float qX = qx / 127.0f;
			float qY = qy / 127.0f;
			float qZ = qz / 127.0f;
			float qW = qw / 127.0f;

			float xx = qX * qX;
			float yy = qY * qY;
			float zz = qZ * qZ;
			float ww = qW * qW;

			//use normalization that is insensitive to errors
			//in compression of quaternion parameters
			double s = 1.0 / (ww + xx + yy + zz);

			// elements of rotation matrix	
			orient.Matrix = new float[3 * 3];

			orient.Matrix[0] = (float)((xx - yy - zz + ww) * s);
			orient.Matrix[4] = (float)((-xx + yy - zz + ww) * s);
			orient.Matrix[8] = (float)((-xx - yy + zz + ww) * s);

			float xy = qX * qY;
			float zw = qZ * qW;

			orient.Matrix[3] = (float)(2 * (xy + zw) * s);
			orient.Matrix[1] = (float)(2 * (xy - zw) * s);

			float xz = qX * qZ;
			float yw = qY * qW;
			orient.Matrix[6] = (float)(2 * (xz - yw) * s);
			orient.Matrix[2] = (float)(2 * (xz + yw) * s);

			float yz = qY * qZ;
			float xw = qX * qW;
			orient.Matrix[7] = (float)(2 * (yz + xw) * s);
			orient.Matrix[5] = (float)(2 * (yz - xw) * s);
		}
	}

	/// <summary>
	/// The constructor truncates real coordinates to whole units and scales confidence by 255.
	/// </summary>
	class PackedJoint
	{
		public Int16 rx;
		public Int16 ry;
		public Int16 rz;

		public Int16 px;
		public Int16 py;

		public byte confidence;
		public byte jt;

		public Quaternion qtr = new Quaternion();

		public PackedJoint() {}

		public PackedJoint(ref Joint j)
		{
			rx = (short)j.Real.X;
			ry = (short)j.Real.Y;
			rz = (short)j.Real.Z;

			const int NORMALIZE_COORD= (1 << (13 - 1)) - 1; //=8191
			// A projection of 0.5 packs to 4095, since 4095.5 is truncated, and decodes as
			// 4095/8191, about 0.49994.
			px = (short)(j.Proj.X * NORMALIZE_COORD);
			py = (short)(j.Proj.Y * NORMALIZE_COORD);

			confidence = (byte)(j.Confidence * 255);
			jt = (byte)j.Type;

			Orientation orient = j.Orient;
			qtr = new Quaternion(ref orient);
		}

		public void fillJoint(out Joint j)
		{
			j = new Joint();

			Orientation orient;
			qtr.fillOrient(out orient);

			j.Type = (JointType)jt;
			j.Confidence = (float)(confidence / 255.0);
			j.Real = new Vector3(rx, ry, rz);
			const int NORMALIZE_COORD = (1 << (13 - 1)) - 1; //=8191
			// The projected Z takes the real Z, since the record carries no separate projected
			// depth.
			j.Proj = new Vector3((float)px / NORMALIZE_COORD, (float)py / NORMALIZE_COORD, rz);
			j.Orient = orient;
		}

	}

	/// <summary>
	/// A normal component of 0.7071 packs to 89 and decodes as about 0.7008; the floor point keeps
	/// only whole units.
	/// </summary>
	class PackedFloor
	{
		public Int16 x;
		public Int16 y;
		public Int16 z;

		public SByte nx;
		public SByte ny;
		public SByte nz;

		public PackedFloor() {}

		public PackedFloor(ref Vector3 floor, ref Vector3 floorNormal)
		{
			x = (Int16)floor.X;
			y = (Int16)floor.Y;
			z = (Int16)floor.Z;

			nx = (SByte)(floorNormal.X * 127);
			ny = (SByte)(floorNormal.Y * 127);
			nz = (SByte)(floorNormal.Z * 127);
		}

		public void fillFloor(out Vector3 floor, out Vector3 floorNormal)
		{
			floor = new Vector3();
			floor.X = x;
			floor.Y = y;
			floor.Z = z;

			floorNormal = new Vector3();
			floorNormal.X = nx / 127.0f;
			floorNormal.Y = ny / 127.0f;
			floorNormal.Z = nz / 127.0f;
		}
	}

	/// <summary>
	/// Box edges and occlusion are scaled by 255 like the projection, so values outside 0 to 1 do
	/// not fit a byte.
	/// </summary>
	class PackedUser
	{
		public byte uid;

		public Int16 rx;
		public Int16 ry;
		public Int16 rz;

		// Normalized coordinates [0..255]
		public byte px;
		public byte py;

		public byte top;
		public byte bottom;
		public byte left;
		public byte right;

		public byte occ;

		public PackedUser() {}

		public PackedUser(ref User user)
		{
			uid = (byte)user.ID;

			rx = (short)user.Real.X;
			ry = (short)user.Real.Y;
			rz = (short)user.Real.Z;

			px = (byte)(user.Proj.X * 255);
			py = (byte)(user.Proj.Y * 255);

			top = (byte)(user.Box.Top * 255);
			bottom = (byte)(user.Box.Bottom * 255);
			left = (byte)(user.Box.Left * 255);
			right = (byte)(user.Box.Right * 255);

			occ = (byte)(user.Occlusion * 255);
		}

		public void fillUser(out User user)
		{
			user = new User();
			user.ID = uid;
			user.Real = new Vector3(rx, ry, rz);
			// The projected Z takes the real Z, as for joints.
			user.Proj = new Vector3(px / 255.0f, py / 255.0f, rz);
			user.Box = new BoundingBox(top/255.0f, bottom/255.0f, left/255.0f, right/255.0f);
			user.Occlusion = occ / 255.0f;
		}
	}

	/// <summary>
	/// Each field holds a 2-bit value from 0 to 3; HandDataDecompressor treats a non-zero left or
	/// right as a present hand.
	/// </summary>
	class ValHands
	{
		public byte left;
		public byte right;
		public byte leftPointer;
		public byte rightPointer;
		public ValHands() { }
	}

	/// <summary>
	/// X and Y in 0 to 1 map to 0 to 65535, pressure is truncated to a UInt16, and any non-zero
	/// click byte decodes as true.
	/// </summary>
	class PackedHand
	{
		public byte click;
		public UInt16 press;
		public UInt16 x;
		public UInt16 y;

		public PackedHand() {}

		public PackedHand(ref HandContent hand)
		{
			click = Convert.ToByte(hand.Click);
			press = (UInt16)hand.Pressure;
			x = (UInt16)(hand.X * 65535);
			y = (UInt16)(hand.Y * 65535);
		}

		public void fillHand(out HandContent hand)
		{
			hand = new HandContent();

			hand.Click = Convert.ToBoolean(click);
			hand.Pressure = press;
			hand.X = x / 65535.0f;
			hand.Y = y / 65535.0f;
		}
	}

	class PackedOcclusionIssue
	{
		// Exist (0 - false value / 1 - true value)
		public byte exist;

		public PackedOcclusionIssue()
		{
			exist = 0;
		}

		public PackedOcclusionIssue(ref issues.OcclusionIssue issue)
		{
			if (issue != null)
			{
				exist = 1;
			}
			else
			{
				exist = 0;
			}
		}

		/// <summary>
		/// Only the value 1 yields an issue; 0, 2 or any other value yields null.
		/// </summary>
		public void fillIssue(out issues.OcclusionIssue issue)
		{	
			if (exist != 1)
			{
				issue = null;
			}
			else
			{
				issue = new issues.OcclusionIssue();
			}
		}
		
	}

	/// <summary>
	/// Each side is stored as 0 or 1, and a null issue packs as all zeros.
	/// </summary>
	class PackedFrameBorderIssue
	{
		// Fill the fields of struct ( - 0 / Non-zero - 1)
		public byte left;
		public byte right;
		public byte top;

		public PackedFrameBorderIssue()
		{
			left = 0;
			right = 0;
			top = 0;
		}

		public PackedFrameBorderIssue(ref issues.FrameBorderIssue issue)
		{
			left = 0;
			right = 0;
			top = 0;
			
			if (issue == null)
			{
				return;
			}

			if (issue.Left)
			{
				left = 1;
			}

			if (issue.Right)
			{
				right = 1;
			}

			if (issue.Top)
			{
				top = 1;
			}
		}

		public void fillIssue(out issues.FrameBorderIssue issue)
		{
			// A record with no side set decodes as null rather than as an issue with every flag
			// false.
			if (left == 0 && right == 0 && top == 0)
			{
				issue = null;
			}
			else
			{
				bool left_value  = (left  == 0) ? false : true;
				bool right_value = (right == 0) ? false : true;
				bool top_value   = (top   == 0) ? false : true;
				
				issue = new issues.FrameBorderIssue(left_value, right_value, top_value);
			}
		}
	}

	/// @endcond

}
