/*
 * Implements each module on the native runtime through the NativeImporter calls. Each constructor
 * creates the native module, passes the returned status to throwException and registers its
 * callbacks. A callback copies the runtime's data into managed types, releases the native data and
 * then raises the matching event, and the synchronous getters fetch and copy fresh data the same
 * way. Issue data is the exception: NativeIssuesData keeps the pointer and queries it on demand
 * until its finalizer frees it.
 */
using System;
using System.Runtime.InteropServices;
using static nuitrack.NativeImporter;

namespace nuitrack
{
	/// @cond NODOC
	// Each data pointer that the runtime hands over is copied into managed objects at once,
	// then released. Callback delegates are kept in fields so that they are not collected.

	class NativeDepthSensor : DepthSensor
	{
		DepthSensorUpdateCallback updateCallback;

		public NativeDepthSensor()
		{
			// The module pointer must exist before any callback is registered on it, so creation
			// comes first, and a failed status throws before registration.
			throwException(nuitrack_CreateDepthSensor(out modulePtr));
			// Stores the copy in the cached field before raising OnUpdate, so handlers and later
			// readers of depthFrame see the same frame.
			updateCallback = dataPtr => SignalOnUpdate(depthFrame = copyFrame(dataPtr));
			nuitrack_OnDepthSensorUpdate(modulePtr, updateCallback);
		}

		static DepthFrame copyFrame(IntPtr dataPtr)
		{
			DepthFrame frame = new DepthFrame();
			frame.Rows = nuitrack_GetDepthFrameRows(dataPtr);
			frame.Cols = nuitrack_GetDepthFrameCols(dataPtr);
			frame.ID = nuitrack_GetDepthFrameID(dataPtr);
			frame.Timestamp = nuitrack_GetDepthFrameTimestamp(dataPtr);
			// Two bytes per pixel, so a 480x640 frame copies 614400 bytes.
			frame.Data = new byte[frame.Rows * frame.Cols * 2];
			Marshal.Copy(nuitrack_GetDepthFrameData(dataPtr), frame.Data, 0, frame.Data.Length);
			// Released only after the copy, because the data pointer must stay valid while
			// Marshal.Copy reads it; the returned frame holds no native memory.
			nuitrack_DestroyDepthSensorData(dataPtr);
			return frame;
		}

		internal override void Destroy() { nuitrack_DestroyDepthSensor(modulePtr); }

		/// <summary>
		/// Copies a fresh frame from the runtime instead of returning the cached one, so each call
		/// allocates a new buffer.
		/// </summary>
		public override DepthFrame GetDepthFrame() { return copyFrame(nuitrack_GetDepthSensorData(modulePtr)); }

		public override OutputMode GetOutputMode()
		{
			OutputMode mode;
			nuitrack_GetDepthSensorOutputMode(modulePtr, out mode);
			return mode;
		}

		public override Vector3 ConvertProjToRealCoords(int x, int y, ushort depth) { return nuitrack_ConvertProjToRealCoordsXYZ(modulePtr, x, y, depth); }
		public override Vector3 ConvertProjToRealCoords(Vector3 p) { return nuitrack_ConvertProjToRealCoordsVector3(modulePtr, p); }
		public override Vector3 ConvertRealToProjCoords(float x, float y, float z) { return nuitrack_ConvertRealToProjCoordsXYZ(modulePtr, x, y, z); }
		public override Vector3 ConvertRealToProjCoords(Vector3 p) { return nuitrack_ConvertRealToProjCoordsVector3(modulePtr, p); }
		public override bool IsMirror() { return nuitrack_IsDepthSensorMirror(modulePtr); }
		public override void SetMirror(bool mirror) { nuitrack_SetDepthSensorMirror(modulePtr, mirror); }
	}

	class NativeUserTracker : UserTracker
	{
		UserTrackerUpdateCallback updateCallback;
		UserTrackerUserCallback newUserCallback, lostUserCallback;

		public NativeUserTracker()
		{
			throwException(nuitrack_CreateUserTracker(out modulePtr));
			updateCallback = dataPtr => SignalOnUpdate(userFrame = copyFrame(dataPtr));
			newUserCallback = userID => SignalOnUser(true, userID);
			lostUserCallback = userID => SignalOnUser(false, userID);
			nuitrack_OnUserTrackerUpdate(modulePtr, updateCallback);
			nuitrack_UserTrackerOnNewUser(modulePtr, newUserCallback);
			nuitrack_UserTrackerOnLostUser(modulePtr, lostUserCallback);
		}

		static UserFrame copyFrame(IntPtr dataPtr)
		{
			UserFrame frame = new UserFrame();
			frame.Rows = nuitrack_GetUserFrameRows(dataPtr);
			frame.Cols = nuitrack_GetUserFrameCols(dataPtr);
			frame.ID = nuitrack_GetUserFrameID(dataPtr);
			frame.Timestamp = nuitrack_GetUserFrameTimestamp(dataPtr);
			// The label map uses the same two-bytes-per-pixel size as the depth frame.
			frame.Data = new byte[frame.Rows * frame.Cols * 2];
			Marshal.Copy(nuitrack_GetUserFrameData(dataPtr), frame.Data, 0, frame.Data.Length);
			frame.NumUsers = nuitrack_GetUserFrameNumUsers(dataPtr);
			frame.Users = new User[frame.NumUsers];
			// Each user struct is written straight into its array slot; a NumUsers of zero leaves
			// an empty array.
			for (int i = 0; i < frame.NumUsers; i++)
			{
				nuitrack_GetUserFrameUser(dataPtr, i, out frame.Users[i]);
			}
			// Floor and FloorNormal are read into the frame's fields through out parameters,
			// before the native data is released.
			nuitrack_GetUserFrameFloor(dataPtr, out frame.Floor);
			nuitrack_GetUserFrameFloorNormal(dataPtr, out frame.FloorNormal);
			nuitrack_DestroyUserTrackerData(dataPtr);
			return frame;
		}

		internal override void Destroy() { nuitrack_DestroyUserTracker(modulePtr); }

		public override UserFrame GetUserFrame() { return copyFrame(nuitrack_GetUserTrackerData(modulePtr)); }
		public override float GetProcessingTime() { return nuitrack_GetUserTrackerProcessingTime(modulePtr); }
	}

	class NativeSkeletonTracker : SkeletonTracker
	{
		SkeletonTrackerUpdateCallback updateCallback;
		UserCallback newUserCallback, lostUserCallback;

		public NativeSkeletonTracker()
		{
			throwException(nuitrack_CreateSkeletonTracker(out modulePtr));
			updateCallback = dataPtr => SignalOnUpdate(skeletonData = copyData(dataPtr));
			// The native new and lost user callbacks also pass a pointer, which is ignored; only
			// the ID reaches the events.
			newUserCallback = (ptr, userID) => SignalOnUser(true, userID);
			lostUserCallback = (ptr, userID) => SignalOnUser(false, userID);
			nuitrack_OnSkeletonUpdate(modulePtr, updateCallback);
			nuitrack_OnNewUser(modulePtr, newUserCallback);
			nuitrack_OnLostUser(modulePtr, lostUserCallback);
		}

		static SkeletonData copyData(IntPtr dataPtr)
		{
			SkeletonData data = new SkeletonData();
			data.NumUsers = nuitrack_GetNumUsers(dataPtr);
			data.Skeletons = new Skeleton[data.NumUsers];
			for (int i = 0; i < data.NumUsers; i++)
			{
				// One slot per JointType value including None, 25 in all, and joint j is stored at
				// index j, which keeps Joints indexed by JointType; every skeleton gets its own
				// array.
				Joint[] joints = new Joint[Enum.GetValues(typeof(JointType)).Length];
				for (int j = 0; j < joints.Length; j++)
				{
					nuitrack_GetSkeletonJoint(dataPtr, i, j, out joints[j]);
				}
				// The skeleton ID comes from the runtime for index i, so a skeleton's array
				// position and its ID are separate values.
				data.Skeletons[i] = new Skeleton(nuitrack_GetSkeletonID(dataPtr, i), joints);
			}
			nuitrack_DestroySkeletonTrackerData(dataPtr);
			return data;
		}

		internal override void Destroy() { nuitrack_DestroySkeletonTracker(modulePtr); }

		public override SkeletonData GetSkeletons() { return copyData(nuitrack_GetSkeletonTrackerData(modulePtr)); }
		public override void SetNumActiveUsers(int numUsers) { nuitrack_SetNumActiveUsers(modulePtr, numUsers); }
		public override bool IsAutoTracking() { return nuitrack_IsAutoTracking(modulePtr); }
		public override void SetAutoTracking(bool tracking) { nuitrack_SetAutoTracking(modulePtr, tracking); }
		public override bool IsTracking(int userID) { return nuitrack_IsTracking(modulePtr, userID); }
		public override void StartTracking(int userID) { nuitrack_StartTracking(modulePtr, userID); }
		public override void StopTracking(int userID) { nuitrack_StopTracking(modulePtr, userID); }
		public override float GetProcessingTime() { return nuitrack_GetSkeletonTrackerProcessingTime(modulePtr); }
	}

	class NativeGestureRecognizer : GestureRecognizer
	{
		OnNewGesturesCallback newGesturesCallback;
		OnUsersStateChangedCallback stateChangedCallback;
		OnUsersGesturesUpdateCallback gesturesUpdateCallback;

		public NativeGestureRecognizer()
		{
			throwException(nuitrack_CreateGestureRecognizer(out modulePtr));
			// All three callbacks follow the same order: size the array from the runtime's count,
			// fill each slot, release the native data, then raise the event, so handlers never see
			// the native pointer.
			newGesturesCallback = dataPtr =>
			{
				GestureData data = new GestureData();
				data.Timestamp = nuitrack_GetUserGesturesTimestamp(dataPtr);
				data.Gestures = new Gesture[nuitrack_GetUserGesturesNumGestures(dataPtr)];
				for (int i = 0; i < data.Gestures.Length; i++)
				{
					nuitrack_GetUserGesture(dataPtr, i, out data.Gestures[i]);
				}
				nuitrack_DestroyGestureRecognizerData(dataPtr);
				SignalOnUpdate(data);
			};
			stateChangedCallback = dataPtr =>
			{
				UsersStateChanges changes = new UsersStateChanges();
				changes.Timestamp = nuitrack_GetUsersStateChangesTimestamp(dataPtr);
				changes.Changes = new UserState[nuitrack_GetNumUsersStateChanges(dataPtr)];
				for (int i = 0; i < changes.Changes.Length; i++)
				{
					nuitrack_GetUserStateChange(dataPtr, i, out changes.Changes[i]);
				}
				nuitrack_DestroyUsersStateChanges(dataPtr);
				SignalOnUsersStateChanged(changes);
			};
			gesturesUpdateCallback = dataPtr =>
			{
				UsersGesturesState state = new UsersGesturesState();
				state.Timestamp = nuitrack_GetUsersGesturesStateTimestamp(dataPtr);
				// Each user's entry is a value tuple stored in the array, so its State and
				// Gestures fields can be filled in place; each user has its own gesture count.
				state.Users = new (UserState, GestureState[])[nuitrack_GetNumUsersGestures(dataPtr)];
				for (int i = 0; i < state.Users.Length; i++)
				{
					nuitrack_GetUserStateData(dataPtr, i, out state.Users[i].State);
					state.Users[i].Gestures = new GestureState[nuitrack_GetNumUserGestureState(dataPtr, i)];
					for (int j = 0; j < state.Users[i].Gestures.Length; j++)
					{
						nuitrack_GetUserGestureState(dataPtr, i, j, out state.Users[i].Gestures[j]);
					}
				}
				nuitrack_DestroyUsersStateData(dataPtr);
				SignalOnGesturesUpdate(state);
			};
			nuitrack_OnNewGestures(modulePtr, newGesturesCallback);
			nuitrack_OnUsersStateChanged(modulePtr, stateChangedCallback);
			nuitrack_OnGesturesUpdate(modulePtr, gesturesUpdateCallback);
		}

		internal override void Destroy() { nuitrack_DestroyGestureRecognizer(modulePtr); }

		public override void SetControlStatus(bool status) { nuitrack_UserGesturesSetControlStatus(modulePtr, status); }
		public override float GetProcessingTime() { return nuitrack_GetGestureRecognizerProcessingTime(modulePtr); }
	}

	class NativeHandTracker : HandTracker
	{
		OnHandTrackerUpdateCallback updateCallback;

		public NativeHandTracker()
		{
			throwException(nuitrack_CreateHandTracker(out modulePtr));
			updateCallback = dataPtr =>
			{
				HandTrackerData data = new HandTrackerData();
				data.Timestamp = nuitrack_GetHandTrackerDataTimestamp(dataPtr);
				data.UsersHands = new UserHands[nuitrack_HandTrackerGetNumUsers(dataPtr)];
				for (int i = 0; i < data.UsersHands.Length; i++)
				{
					int userId;
					HandContent left, right;
					nuitrack_HandTrackerGetUserHands(dataPtr, i, out userId, out left, out right);
					// A negative X marks an absent hand, which becomes null; e.g. a left X of -1
					// gives a null LeftHand while a right hand at X 0.4 is kept.
					data.UsersHands[i] = new UserHands(userId, left.X < 0 ? null : left, right.X < 0 ? null : right);
				}
				nuitrack_DestroyHandTrackerData(dataPtr);
				SignalOnUpdate(data);
			};
			nuitrack_OnHandTrackerUpdate(modulePtr, updateCallback);
		}

		internal override void Destroy() { nuitrack_DestroyHandTracker(modulePtr); }

		public override float GetProcessingTime() { return nuitrack_GetHandTrackerProcessingTime(modulePtr); }
	}

	class NativeIssueTracker : IssueTracker
	{
		OnIssueTrackerUpdateCallback updateCallback;

		/// <summary>
		/// Registers its callback with the runtime directly rather than on a module handle, so
		/// modulePtr stays zero for this module.
		/// </summary>
		public NativeIssueTracker()
		{
			// Wraps the pointer without copying; the cached issuesData keeps the latest wrapper
			// reachable until the next update replaces it.
			updateCallback = dataPtr => SignalOnUpdate(issuesData = new NativeIssuesData(dataPtr));
			nuitrack_OnIssueTrackerUpdate(updateCallback);
		}

		public override float GetProcessingTime() { return 0; }
	}

	/// The runtime's issue data lists no users, so it is asked user by user and released when collected.
	class NativeIssuesData : issues.IssuesData
	{
		IntPtr dataPtr;

		public NativeIssuesData(IntPtr dataPtr) { this.dataPtr = dataPtr; }

		/// <summary>
		/// Frees the native data when the garbage collector finalizes the wrapper, so queries stay
		/// valid for as long as a reference to it is held.
		/// </summary>
		~NativeIssuesData() { nuitrack_DestroyIssueTrackerData(dataPtr); }

		/// The native runtime reports no global issues.
		public override T GetIssue<T>() { return null; }

		/// <summary>
		/// Answers only OcclusionIssue and FrameBorderIssue by testing T; any other Issue type
		/// gives null.
		/// </summary>
		public override T GetUserIssue<T>(int userId)
		{
			if (typeof(T) == typeof(issues.OcclusionIssue))
			{
				// A new OcclusionIssue is made on each positive answer, so two calls return two
				// distinct objects.
				return nuitrack_GetOcclusionIssue(dataPtr, userId) ? new issues.OcclusionIssue() as T : null;
			}
			if (typeof(T) == typeof(issues.FrameBorderIssue))
			{
				bool left, right, top;
				nuitrack_GetFrameBorderIssue(dataPtr, userId, out left, out right, out top);
				// Null when no side is flagged; e.g. left false, right true and top false give an
				// issue with only Right set.
				return (left || right || top) ? new issues.FrameBorderIssue(left, right, top) as T : null;
			}
			return null;
		}
	}
	/// @endcond
}
