/*
 * Nuitrack is a static facade: every call forwards to impl, the back end chosen by the last Init.
 * NuitrackImpl keeps every module that its Create methods hand out through add, so Release can
 * destroy them all. NativeNuitrack maps each call to the runtime and passes each status to
 * throwException, and WirelessNuitrack is the remote variant. The calls are made in this order:
 * Init, the module Create calls, Run, repeated Update, then Release.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static nuitrack.NativeImporter;

namespace nuitrack
{
	/// The engine. Init chooses the back end: the native runtime, or a remote sensor at an address.
	public static class Nuitrack
	{
		/// @cond NODOC
		internal static NuitrackImpl impl = new NativeNuitrack();
		/// @endcond

		/// Starts the native runtime.
		public static void Init()
		{
			// Replaces the back end before initializing it, so modules created earlier stay with
			// the previous back end and its list.
			impl = new NativeNuitrack();
			impl.Init();
		}

		/// Uses the remote sensor that streams its frames from this address.
		public static void Init(string remoteAddress)
		{
			impl = new WirelessNuitrack(remoteAddress);
			impl.Init();
		}

		public static void Run() { impl.Run(); }
		public static void Update() { impl.Update(); }
		public static void Update(Module module) { impl.Update(module); }
		public static void WaitUpdate(Module module) { impl.WaitUpdate(module); }
		public static void Release() { impl.Release(); }
		public static void SetConfigValue(string key, string value) { impl.SetConfigValue(key, value); }
		public static string GetConfigValue(string key) { return impl.GetConfigValue(key); }
	}

	/// @cond NODOC
	abstract class NuitrackImpl
	{
		/// <summary>
		/// Filled only through add, in creation order.
		/// </summary>
		List<Module> modules = new List<Module>();

		public abstract void Init();
		public abstract void Run();
		public abstract void Update();
		public abstract void Update(Module module);
		public abstract void WaitUpdate(Module module);

		public virtual void Release()
		{
			// Destroys the modules in creation order, then clears the list so a second Release
			// destroys nothing twice.
			foreach (Module module in modules)
			{
				module.Destroy();
			}
			modules.Clear();
		}

		public abstract void SetConfigValue(string key, string value);
		public abstract string GetConfigValue(string key);

		public abstract DepthSensor CreateDepthSensor();
		public abstract UserTracker CreateUserTracker();
		public abstract SkeletonTracker CreateSkeletonTracker();
		public abstract GestureRecognizer CreateGestureRecognizer();
		public abstract HandTracker CreateHandTracker();
		public abstract IssueTracker CreateIssueTracker();

		protected T add<T>(T module) where T : Module
		{
			modules.Add(module);
			return module;
		}
	}

	class NativeNuitrack : NuitrackImpl
	{
		public override void Init() { throwException(nuitrack_Initialize()); }
		public override void Run() { throwException(nuitrack_Run()); }
		public override void Update() { throwException(nuitrack_Update()); }
		/// <summary>
		/// Synchronizes on the given module's handle rather than on all modules.
		/// </summary>
		public override void Update(Module module) { throwException(nuitrack_SyncUpdate(module.modulePtr)); }
		public override void WaitUpdate(Module module) { throwException(nuitrack_WaitSyncUpdate(module.modulePtr)); }

		public override void Release()
		{
			// Module handles are destroyed first, while the runtime is still initialized.
			base.Release();
			throwException(nuitrack_Release());
		}

		public override void SetConfigValue(string key, string value) { throwException(nuitrack_SetConfigValue(key, value)); }

		public override string GetConfigValue(string key)
		{
			// Passes the 1024-character capacity as the buffer size and returns whatever text the
			// runtime wrote into the buffer.
			StringBuilder buffer = new StringBuilder(1024);
			throwException(nuitrack_GetConfigValue(key, buffer, buffer.Capacity));
			return buffer.ToString();
		}

		public override DepthSensor CreateDepthSensor() { return add(new NativeDepthSensor()); }
		public override UserTracker CreateUserTracker() { return add(new NativeUserTracker()); }
		public override SkeletonTracker CreateSkeletonTracker() { return add(new NativeSkeletonTracker()); }
		public override GestureRecognizer CreateGestureRecognizer() { return add(new NativeGestureRecognizer()); }
		public override HandTracker CreateHandTracker() { return add(new NativeHandTracker()); }
		public override IssueTracker CreateIssueTracker() { return add(new NativeIssueTracker()); }
	}
	/// @endcond
}
