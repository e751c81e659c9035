/*
 * Declares the data that the modules hand to callers. The structs with sequential layout are
 * filled directly by the native runtime through out parameters, so their field order and sizes
 * must match the runtime's layout. The classes are managed containers that the modules build from
 * those structs and from copied byte buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace nuitrack
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}

	/// <summary>
	/// The matrix is marshaled inline as nine floats, so the struct's native size holds all nine
	/// values rather than a pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Orientation
	{
		/// Rotation matrix, row by row.
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
		public float[] Matrix;
	}

	/// <summary>
	/// Member order sets each joint's index in Skeleton.Joints, and the member count, 25, sets how
	/// many joints the native skeleton tracker reads per skeleton, so adding or reordering members
	/// changes both.
	/// </summary>
	public enum JointType
	{
		None,
		Head,
		Neck,
		Torso,
		Waist,
		LeftCollar,
		LeftShoulder,
		LeftElbow,
		LeftWrist,
		LeftHand,
		LeftFingertip,
		RightCollar,
		RightShoulder,
		RightElbow,
		RightWrist,
		RightHand,
		RightFingertip,
		LeftHip,
		LeftKnee,
		LeftAnkle,
		LeftFoot,
		RightHip,
		RightKnee,
		RightAnkle,
		RightFoot
	};

	[StructLayout(LayoutKind.Sequential)]
	public struct Joint
	{
		public JointType Type;
		public float Confidence;
		public Vector3 Real;
		/// X and Y normalized to [0, 1], Z the depth in mm.
		public Vector3 Proj;
		public Orientation Orient;
	}

	public class Skeleton
	{
		public int ID;
		/// Indexed by JointType.
		public Joint[] Joints;

		/// <summary>
		/// Keeps the given joints array itself; the array is not copied.
		/// </summary>
		public Skeleton(int id, Joint[] joints)
		{
			ID = id;
			Joints = joints;
		}
	}

	public class SkeletonData
	{
		public int NumUsers;
		public Skeleton[] Skeletons;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct BoundingBox
	{
		public float Top;
		public float Bottom;
		public float Left;
		public float Right;

		public BoundingBox(float top, float bottom, float left, float right)
		{
			Top = top;
			Bottom = bottom;
			Left = left;
			Right = right;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct User
	{
		public int ID;
		public Vector3 Real;
		public Vector3 Proj;
		public BoundingBox Box;
		public float Occlusion;
	}

	/// <summary>
	/// Pixel (r, c) starts at byte (r * Cols + c) * 2; e.g. with Cols 640, pixel (1, 2) starts at
	/// byte 1284.
	/// </summary>
	public class DepthFrame
	{
		public int Rows;
		public int Cols;
		public UInt64 ID;
		public UInt64 Timestamp;
		/// Rows x Cols depth values in mm, two bytes (little endian) a pixel.
		public byte[] Data;
	}

	/// <summary>
	/// In the native copy Users holds NumUsers entries, and the label map in Data uses the same
	/// pixel offsets as DepthFrame.
	/// </summary>
	public class UserFrame
	{
		public int Rows;
		public int Cols;
		public UInt64 ID;
		public UInt64 Timestamp;
		/// Rows x Cols user labels, two bytes a pixel; 0 is no user.
		public byte[] Data;
		public int NumUsers;
		public User[] Users;
		public Vector3 Floor;
		public Vector3 FloorNormal;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct OutputMode
	{
		public int FPS;
		public int XRes;
		public int YRes;
		/// Horizontal field of view in radians.
		public float HFOV;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Gesture
	{
		public int UserID;
		public GestureType Type;
	}

	public class GestureData
	{
		public UInt64 Timestamp;
		public Gesture[] Gestures;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct UserState
	{
		public int UserID;
		public UserStateType State;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct GestureState
	{
		public GestureType Type;
		/// Progress of the gesture in percent.
		public int Progress;
	}

	public class UsersStateChanges
	{
		public UInt64 Timestamp;
		public UserState[] Changes;
	}

	public class UsersGesturesState
	{
		public UInt64 Timestamp;
		public (UserState State, GestureState[] Gestures)[] Users;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct HandContent
	{
		/// Normalized to [0, 1]; the native runtime gives a negative X for an absent hand.
		public float X;
		public float Y;
		/// <summary>
		/// Click uses the default struct marshaling for bool, a four-byte value, and this width
		/// fixes the native offset of Pressure.
		/// </summary>
		public bool Click;
		public UInt32 Pressure;
	}

	public class UserHands
	{
		public int UserId;
		/// <summary>
		/// Null when no hand of that side was reported.
		/// </summary>
		public HandContent? LeftHand;
		public HandContent? RightHand;

		public UserHands(int userId, HandContent? left, HandContent? right)
		{
			UserId = userId;
			LeftHand = left;
			RightHand = right;
		}
	}

	public class HandTrackerData
	{
		public UInt64 Timestamp;
		public UserHands[] UsersHands;
	}
}
