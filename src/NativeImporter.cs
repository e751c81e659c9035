/*
 * Declares the managed entry points into the native tracking library and turns its integer status
 * codes into exceptions. The regions share one lifecycle. A Create call hands back an opaque
 * module handle through an out parameter. Registration calls attach Cdecl callbacks that receive
 * opaque data pointers, and Get*Data calls return such pointers directly. Accessor calls read
 * fields from those pointers, and Destroy calls take handles and data pointers back to the native
 * side. throwException converts an ExceptionType result into a normal return on OK or a thrown
 * exception otherwise.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace nuitrack
{
	/// <summary>
	/// Holds no state of its own; every member forwards to the native library or maps a code. Any
	/// handle or pointer it returns is owned by the caller, who must pair it with the matching
	/// Destroy call.
	/// </summary>
	internal static class NativeImporter
	{
		/// <summary>
		/// The explicit int base and values must match the native numbering. The marshaler converts
		/// the returned int straight into this enum without range checking, so an unlisted native
		/// value arrives as an undefined member.
		/// </summary>
		public enum ExceptionType: int
	    {
	    	OK = 0,
	    	EXCEPTION = 1,
			TERMINATE_EXCEPTION = 2,
			BAD_CONFIG_VALUE_EXCEPTION = 3,
			CONFIG_NOT_FOUND_EXCEPTION = 4,
			MODUDLE_NOT_FOUND_EXCEPTION = 5,
			LICENSE_NOT_ACQUIRED_EXCEPTION = 6,
			MODULE_NOT_INITIALIZED_EXCEPTION = 7,
			MODULE_NOT_STARTED_EXCEPTION = 8
	    }

		/// <summary>
		/// Shared by every DllImport below. The runtime adds the platform's usual prefix and
		/// extension when it resolves the file, which happens on the first call rather than at
		/// load.
		/// </summary>
		public const string NuitrackLibrary = "nuitrack";

		#region CONFIG
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_Initialize();

		/// <summary>
		/// With no CharSet given, key and value are marshaled as null-terminated ANSI strings.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_SetConfigValue( 
			string key, 
			string value);

		/// <summary>
		/// The marshaler hands the native side a buffer sized from the StringBuilder's capacity.
		/// Create the builder with at least bufferSize capacity, for example new StringBuilder(256)
		/// with bufferSize 256, so the size the native side is told matches the space it actually
		/// gets.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_GetConfigValue( 
			string key,
			StringBuilder buffer,
			int bufferSize);
		#endregion
		#region ENGINE
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_Run();

		/// <summary>
		/// Update takes no module handle, while the two sync variants below take one returned by a
		/// Create call.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_Update();

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_SyncUpdate(IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_WaitSyncUpdate(IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_Release();
		#endregion

		#region DEPTH_SENSOR
		/// <summary>
		/// ptr is meaningful only when the returned code is OK, so pass the result through
		/// throwException before storing ptr. The handle becomes the modulePtr for every depth
		/// sensor call below.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_CreateDepthSensor( out IntPtr ptr );

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyDepthSensor(IntPtr modulePtr);

		/// <summary>
		/// mode is written by the native side, so the declared layout of OutputMode must match what
		/// it writes.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetDepthSensorOutputMode(IntPtr modulePtr, out OutputMode mode);

		/// <summary>
		/// The result is returned by value, so Vector3's managed layout must match the native
		/// return type. Here x and y are integer pixel positions and depth is an unsigned 16-bit
		/// value.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern Vector3 nuitrack_ConvertProjToRealCoordsXYZ(IntPtr modulePtr, int x, int y, ushort depth);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern Vector3 nuitrack_ConvertProjToRealCoordsVector3(IntPtr modulePtr, Vector3 src);

		/// <summary>
		/// Goes the other way from the two calls above, taking real-world floats and returning
		/// projective coordinates in a Vector3.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern Vector3 nuitrack_ConvertRealToProjCoordsXYZ(IntPtr modulePtr, float x, float y, float z);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern Vector3 nuitrack_ConvertRealToProjCoordsVector3(IntPtr modulePtr, Vector3 src);

		/// <summary>
		/// I1 makes the marshaler read a one-byte bool. Without it, the default for a returned bool
		/// is a four-byte value.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool nuitrack_IsDepthSensorMirror(IntPtr modulePtr);

		/// <summary>
		/// mirror has no MarshalAs, so it uses the default four-byte bool marshaling for
		/// parameters, unlike the one-byte return of IsDepthSensorMirror.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_SetDepthSensorMirror(IntPtr modulePtr, bool mirror);

		/// <summary>
		/// Native code calls the delegate through a function pointer. The delegate instance must
		/// stay referenced from managed code for as long as native code may call it. The marshaler
		/// does not keep it alive, so a collected delegate leaves the native side with a dangling
		/// pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void DepthSensorUpdateCallback(IntPtr dataPtr);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void  nuitrack_OnDepthSensorUpdate(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] DepthSensorUpdateCallback callback);

		/// <summary>
		/// Returns an opaque data pointer for the accessors that follow. Read rows, cols, ID,
		/// timestamp and pixels from this same pointer before handing it to
		/// nuitrack_DestroyDepthSensorData.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr nuitrack_GetDepthSensorData(IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyDepthSensorData(IntPtr dataPtr);

		/// <summary>
		/// Rows and cols from one data pointer give the pixel count of that frame; for example, 480
		/// rows by 640 cols is 307200 pixels.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetDepthFrameRows(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetDepthFrameCols(IntPtr dataPtr);

		/// <summary>
		/// ID and timestamp are unsigned 64-bit values, so store them as ulong to avoid sign or
		/// range loss.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetDepthFrameID(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetDepthFrameTimestamp(IntPtr dataPtr);

		/// <summary>
		/// Returns a raw address in native memory reached through dataPtr. Copy what is needed out
		/// of it, for example with Marshal.Copy, before the data pointer is destroyed.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr nuitrack_GetDepthFrameData(IntPtr dataPtr);
		#endregion

		#region USER_TRACKER
		/// <summary>
		/// Same handle pattern as the depth sensor: check the returned code before using ptr as
		/// modulePtr for the calls below.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_CreateUserTracker(out IntPtr ptr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyUserTracker( IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern float nuitrack_GetUserTrackerProcessingTime(IntPtr modulePtr);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void UserTrackerUpdateCallback(IntPtr dataPtr);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void  nuitrack_OnUserTrackerUpdate(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] UserTrackerUpdateCallback callback);

		/// <summary>
		/// This callback gets only the user ID and no module pointer. That differs from
		/// UserCallback in the skeleton region, so one delegate registered on two trackers cannot
		/// tell which one raised it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void UserTrackerUserCallback(int userID);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_UserTrackerOnNewUser(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] UserTrackerUserCallback callback);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_UserTrackerOnLostUser(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] UserTrackerUserCallback callback);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr nuitrack_GetUserTrackerData(IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyUserTrackerData(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetUserFrameRows(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetUserFrameCols(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetUserFrameID(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetUserFrameTimestamp(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr nuitrack_GetUserFrameData(IntPtr dataPtr);

		/// <summary>
		/// The user frame accessors, like the depth ones, all take the data pointer rather than the
		/// module handle.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetUserFrameNumUsers(IntPtr dataPtr);

		/// <summary>
		/// The second argument is named userID, and user is filled in by the native side, so User's
		/// declared layout must match it.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetUserFrameUser(IntPtr dataPtr, int userID, out User user);

		/// <summary>
		/// Floor point and floor normal are each written as a Vector3 through an out parameter.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetUserFrameFloor(IntPtr dataPtr, out Vector3 floor);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetUserFrameFloorNormal(IntPtr dataPtr, out Vector3 floorNormal);
		#endregion

		#region SKELETON_TRACKER

		/// <summary>
		/// Same handle pattern: ptr is only usable after an OK result.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_CreateSkeletonTracker(out IntPtr ptr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroySkeletonTracker( IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool nuitrack_IsAutoTracking(IntPtr modulePtr);

		/// <summary>
		/// tracking is marshaled as a default four-byte bool, while IsAutoTracking reads back a
		/// one-byte bool.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_SetAutoTracking(IntPtr modulePtr, bool tracking);

		/// <summary>
		/// Queries one user by ID; the one-byte return marshaling matches the other Is* calls.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool nuitrack_IsTracking(IntPtr modulePtr, int userID);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_StartTracking(IntPtr modulePtr, int userID);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_StopTracking(IntPtr modulePtr, int userID);

		/// <summary>
		/// Takes a plain int count with no range check on the managed side.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_SetNumActiveUsers(IntPtr modulePtr, int numUsers);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern float nuitrack_GetSkeletonTrackerProcessingTime(IntPtr modulePtr);

		/// <summary>
		/// Unlike UserTrackerUserCallback, this delegate also receives the module pointer, so one
		/// delegate can serve several skeleton trackers.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void UserCallback(IntPtr modulePtr, int userID);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void  nuitrack_OnNewUser(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] UserCallback callback);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void  nuitrack_OnLostUser(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] UserCallback callback);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void SkeletonTrackerUpdateCallback(IntPtr dataPtr);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void  nuitrack_OnSkeletonUpdate(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] SkeletonTrackerUpdateCallback callback);

		/// <summary>
		/// Returns a data pointer read by GetNumUsers, GetSkeletonID and GetSkeletonJoint, and
		/// later handed to nuitrack_DestroySkeletonTrackerData.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr nuitrack_GetSkeletonTrackerData( IntPtr modulePtr);
		
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroySkeletonTrackerData(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetNumUsers(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetSkeletonID(IntPtr dataPtr, int userID);

		/// <summary>
		/// Both userID and jointID are plain ints. joint is written by the native side, so Joint's
		/// declared layout must match what it writes.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetSkeletonJoint(IntPtr dataPtr, int userID, int jointID, out Joint joint);
		#endregion

		#region GESTURE_RECOGNIZER

		/// <summary>
		/// Same handle pattern: ptr is only usable after an OK result.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_CreateGestureRecognizer(out IntPtr ptr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyGestureRecognizer( IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern float nuitrack_GetGestureRecognizerProcessingTime(IntPtr modulePtr);

		/// <summary>
		/// status uses the default four-byte bool marshaling for parameters.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_UserGesturesSetControlStatus(IntPtr modulePtr, bool status);

		/// <summary>
		/// As with every callback here, keep the delegate referenced for as long as it stays
		/// registered.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void OnNewGesturesCallback(IntPtr dataPtr);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_OnNewGestures(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] OnNewGesturesCallback callback);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void  nuitrack_DestroyGestureRecognizerData(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetUserGesturesTimestamp(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetUserGesturesNumGestures(IntPtr dataPtr);

		/// <summary>
		/// Takes a position, not a user ID: loop index from 0 up to
		/// nuitrack_GetUserGesturesNumGestures minus one on the same data pointer.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetUserGesture(IntPtr dataPtr, int index, out Gesture gesture);

		/// <summary>
		/// The users-state callback delivers its own kind of data pointer. Its timestamp, count,
		/// item and destroy calls are the four that follow.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void OnUsersStateChangedCallback(IntPtr dataPtr);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_OnUsersStateChanged(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] OnUsersStateChangedCallback callback);
		
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetUsersStateChangesTimestamp(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetNumUsersStateChanges(IntPtr dataPtr);

		/// <summary>
		/// index runs from 0 to the count from nuitrack_GetNumUsersStateChanges minus one, on the
		/// same data pointer.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetUserStateChange(IntPtr dataPtr, int index, out UserState userStateChange);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyUsersStateChanges(IntPtr dataPtr);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void OnUsersGesturesUpdateCallback(IntPtr dataPtr);
		/// <summary>
		/// The gestures-update data pointer is read by the timestamp, count and per-user state
		/// calls that follow.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_OnGesturesUpdate(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] OnUsersGesturesUpdateCallback callback);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetUsersGesturesStateTimestamp(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetNumUsersGestures(IntPtr dataPtr);

		/// <summary>
		/// Takes user_id, not an index, even though a count is available from
		/// nuitrack_GetNumUsersGestures.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetUserStateData(IntPtr dataPtr, int user_id, out UserState userStateData);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyUsersStateData(IntPtr dataPtr);

		/// <summary>
		/// Per-user gesture states are two-level. First get the count for one user_id, then call
		/// nuitrack_GetUserGestureState with that user_id and each index from 0 to count minus one.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_GetNumUserGestureState(IntPtr data, int user_id);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_GetUserGestureState(IntPtr data, int user_id, int index, out GestureState gestureState);
		#endregion

		#region HAND_TRACKER

		/// <summary>
		/// Same handle pattern: ptr is only usable after an OK result.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ExceptionType nuitrack_CreateHandTracker(out IntPtr ptr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyHandTracker( IntPtr modulePtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern float nuitrack_GetHandTrackerProcessingTime(IntPtr modulePtr);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void OnHandTrackerUpdateCallback(IntPtr dataPtr);
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_OnHandTrackerUpdate(IntPtr modulePtr, [MarshalAs(UnmanagedType.FunctionPtr)] OnHandTrackerUpdateCallback callback);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern ulong nuitrack_GetHandTrackerDataTimestamp(IntPtr dataPtr);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern int nuitrack_HandTrackerGetNumUsers(IntPtr dataPtr);

		/// <summary>
		/// index is a position from 0 to nuitrack_HandTrackerGetNumUsers minus one. The actual user
		/// ID comes back in userId, along with both hands written as HandContent.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_HandTrackerGetUserHands(IntPtr dataPtr, int index, out int userId, out HandContent leftHand, out HandContent rightHand);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl )]
		public static extern void nuitrack_DestroyHandTrackerData(IntPtr dataPtr);
		#endregion

		#region ISSUE_TRACKER

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void OnIssueTrackerUpdateCallback(IntPtr dataPtr);
		/// <summary>
		/// Takes no module handle, so this registration applies to the library as a whole rather
		/// than to one created module.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl)]
		public static extern void nuitrack_OnIssueTrackerUpdate([MarshalAs(UnmanagedType.FunctionPtr)] OnIssueTrackerUpdateCallback callback);

		/// <summary>
		/// Reports occlusion for one userId as a one-byte bool.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool nuitrack_GetOcclusionIssue( IntPtr dataPtr, int userId);

		/// <summary>
		/// Three one-byte flags for the left, right and top frame edges; U1 makes the marshaler
		/// read a single byte for each.
		/// </summary>
		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl)]
		public static extern void nuitrack_GetFrameBorderIssue(IntPtr dataPtr, int userId, 
			[MarshalAs(UnmanagedType.U1)] out bool left, 
			[MarshalAs(UnmanagedType.U1)] out bool right, 
			[MarshalAs(UnmanagedType.U1)] out bool top);

		[DllImport(NuitrackLibrary, CallingConvention = CallingConvention.Cdecl)]
		public static extern void nuitrack_DestroyIssueTrackerData(IntPtr dataPtr);

		#endregion

		/// <summary>
		/// OK returns normally, and each named failure code throws its own exception type.
		/// EXCEPTION and any value outside the enum both throw a plain System.Exception with no
		/// message. For example, a native return of 4 arrives as CONFIG_NOT_FOUND_EXCEPTION and
		/// throws ConfigNotFoundException, while a return of 9 falls to the default branch.
		/// </summary>
		public static void throwException(ExceptionType type)
	    {
	    	switch(type)
	    	{
	    		case ExceptionType.OK:
	    			return;
	    		case ExceptionType.EXCEPTION:
	    			throw new Exception();
	    		case ExceptionType.TERMINATE_EXCEPTION:
	    			throw new TerminateException();
	    		case ExceptionType.BAD_CONFIG_VALUE_EXCEPTION:
	    			throw new BadConfigValueException();
	    		case ExceptionType.CONFIG_NOT_FOUND_EXCEPTION:
	    			throw new ConfigNotFoundException();
	    		case ExceptionType.MODUDLE_NOT_FOUND_EXCEPTION:
	    			throw new ModuleNotFoundException();
	    		case ExceptionType.LICENSE_NOT_ACQUIRED_EXCEPTION:
	    			throw new LicenseNotAcquiredException();
		    	case ExceptionType.MODULE_NOT_INITIALIZED_EXCEPTION:
	    			throw new ModuleNotInitializedException();
	    		case ExceptionType.MODULE_NOT_STARTED_EXCEPTION:
	    			throw new ModuleNotStartedException();
	    		// Catches values the enum does not name, such as a code added on the native side
	    		// that has no managed member yet.
	    		default:
	    			throw new Exception();
	    	}
	    }
	}
}
