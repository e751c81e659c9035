/*
 * Defines the public module hierarchy that each back end implements. Module carries the handle,
 * frame counter and stop flag a back end works with, Module<T> adds the OnUpdate event, and
 * UserModule adds the new and lost user events. Each event is raised only through a protected
 * Signal method, which the back end's callbacks call. Every static Create asks Nuitrack.impl for
 * its instance, so it must follow Nuitrack.Init to get the chosen back end.
 */
using System;
using System.Diagnostics;

namespace nuitrack
{
	/// @cond NODOC
	/// Counts delivered frames and gives their rate per second, renewed each second.
	class PerfCounter
	{
		Stopwatch watch = Stopwatch.StartNew();
		int frames = 0;
		float rate = 0;

		/// <summary>
		/// Counts every call. Once a second or more has passed since the last renewal, it replaces
		/// the rate with frames over elapsed seconds and starts a new window; e.g. 31 ticks in 1.03
		/// s give about 30.1. Until the first window closes it returns 0, and between renewals it
		/// returns the last rate.
		/// </summary>
		public float Tick()
		{
			frames++;
			double seconds = watch.Elapsed.TotalSeconds;
			if (seconds >= 1)
			{
				rate = (float)(frames / seconds);
				frames = 0;
				watch.Restart();
			}
			return rate;
		}
	}
	/// @endcond

	public abstract class Module
	{
		/// @cond NODOC
		internal IntPtr modulePtr = IntPtr.Zero;
		internal PerfCounter perf = new PerfCounter();

		/// <summary>
		/// Volatile because a stream's background thread polls it while Release sets it from
		/// another thread.
		/// </summary>
		internal volatile bool destroyed = false;

		/// Nuitrack.Release destroys each module it created.
		internal virtual void Destroy() { destroyed = true; }
		/// @endcond

		/// Frames received per second (wireless back end).
		public float perfInfo;
	}

	public abstract class Module<T> : Module
	{
		public event Action<T> OnUpdate;

		protected void SignalOnUpdate(T data)
		{
			// Runs the handlers on whatever thread raised the update; with no subscriber the null
			// check makes it a no-op.
			OnUpdate?.Invoke(data);
		}
	}

	/// A module that tells of users coming and going.
	public abstract class UserModule<T> : Module<T>
	{
		public event Action<int> OnNewUser;
		public event Action<int> OnLostUser;

		/// <summary>
		/// Picks the event by isNew before invoking it, so an event with no handler is skipped.
		/// </summary>
		protected void SignalOnUser(bool isNew, int userID)
		{
			(isNew ? OnNewUser : OnLostUser)?.Invoke(userID);
		}
	}

	public abstract class DepthSensor : Module<DepthFrame>
	{
		protected DepthFrame depthFrame;

		/// <summary>
		/// Nuitrack.impl is the back end Init installed, or the native one if Init has not run yet.
		/// </summary>
		public static DepthSensor Create() { return Nuitrack.impl.CreateDepthSensor(); }

		/// <summary>
		/// Returns the frame a subclass last cached, or null before the first one arrives.
		/// </summary>
		public virtual DepthFrame GetDepthFrame() { return depthFrame; }
		public abstract OutputMode GetOutputMode();
		public abstract Vector3 ConvertProjToRealCoords(int x, int y, ushort depth);
		public abstract Vector3 ConvertProjToRealCoords(Vector3 p);
		public abstract Vector3 ConvertRealToProjCoords(float x, float y, float z);
		public abstract Vector3 ConvertRealToProjCoords(Vector3 p);
		public abstract bool IsMirror();
		public abstract void SetMirror(bool mirror);
	}

	public abstract class UserTracker : UserModule<UserFrame>
	{
		protected UserFrame userFrame;

		public static UserTracker Create() { return Nuitrack.impl.CreateUserTracker(); }

		public virtual UserFrame GetUserFrame() { return userFrame; }
		public abstract float GetProcessingTime();
	}

	public abstract class SkeletonTracker : UserModule<SkeletonData>
	{
		protected SkeletonData skeletonData;

		public static SkeletonTracker Create() { return Nuitrack.impl.CreateSkeletonTracker(); }

		public virtual SkeletonData GetSkeletons() { return skeletonData; }
		public abstract void SetNumActiveUsers(int numUsers);
		public abstract bool IsAutoTracking();
		public abstract void SetAutoTracking(bool tracking);
		public abstract bool IsTracking(int userID);
		public abstract void StartTracking(int userID);
		public abstract void StopTracking(int userID);
		public abstract float GetProcessingTime();
	}

	/// OnUpdate gives the new gestures.
	public abstract class GestureRecognizer : Module<GestureData>
	{
		public event Action<UsersStateChanges> OnUsersStateChanged;
		public event Action<UsersGesturesState> OnGesturesUpdate;

		public static GestureRecognizer Create() { return Nuitrack.impl.CreateGestureRecognizer(); }

		protected void SignalOnUsersStateChanged(UsersStateChanges changes)
		{
			OnUsersStateChanged?.Invoke(changes);
		}

		protected void SignalOnGesturesUpdate(UsersGesturesState state)
		{
			OnGesturesUpdate?.Invoke(state);
		}

		public abstract void SetControlStatus(bool status);
		public abstract float GetProcessingTime();
	}

	public abstract class HandTracker : Module<HandTrackerData>
	{
		public static HandTracker Create() { return Nuitrack.impl.CreateHandTracker(); }

		public abstract float GetProcessingTime();
	}

	public abstract class IssueTracker : Module<issues.IssuesData>
	{
		protected issues.IssuesData issuesData;

		public static IssueTracker Create() { return Nuitrack.impl.CreateIssueTracker(); }

		public abstract float GetProcessingTime();
	}
}
