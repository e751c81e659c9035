// Runs every module: with no argument on the native runtime, with an address on the remote sensor there.
using System;
using System.Linq;
using System.Threading;
using nuitrack;
using nuitrack.issues;

static class Example
{
	/// <summary>
	/// Formats each coordinate with at most two decimals and no trailing zeros, so (1.5, 2, 2.346)
	/// prints as (1.5, 2, 2.35).
	/// </summary>
	static string show(Vector3 v) { return $"({v.X:0.##}, {v.Y:0.##}, {v.Z:0.##})"; }

	/// <summary>
	/// A null hand prints as none; a present hand prints its X and Y, with " click" added while
	/// Click is set, e.g. (0.5, 0.25 click).
	/// </summary>
	static string show(HandContent? hand)
	{
		return hand.HasValue ? $"({hand.Value.X:0.##}, {hand.Value.Y:0.##}{(hand.Value.Click ? " click" : "")})" : "none";
	}

	static void Main(string[] args)
	{
		// An address argument selects the remote back end. Init must come before the Create calls
		// below, because each Create asks the back end that Init installed. A malformed address
		// does not throw here: the remote streams keep retrying it once a second.
		if (args.Length > 0)
		{
			Nuitrack.Init(args[0]);
		}
		else
		{
			Nuitrack.Init();
		}

		DepthSensor depth = DepthSensor.Create();
		UserTracker userTracker = UserTracker.Create();
		SkeletonTracker skeletonTracker = SkeletonTracker.Create();
		GestureRecognizer gestureRecognizer = GestureRecognizer.Create();
		HandTracker handTracker = HandTracker.Create();
		IssueTracker issueTracker = IssueTracker.Create();
		// Shared by two handlers: the user tracker handler replaces it on each user frame, and the
		// issue tracker handler queries issues for exactly these IDs. It starts empty, so issue
		// updates before the first user frame print only the global line.
		int[] userIds = new int[0];

		// Reads the first pixel's two bytes as one depth value; BitConverter throws if the frame
		// has no pixels.
		depth.OnUpdate += frame => Console.WriteLine($"depth {frame.Rows}x{frame.Cols}, first pixel {BitConverter.ToUInt16(frame.Data, 0)} mm");
		userTracker.OnUpdate += frame =>
		{
			userIds = frame.Users.Select(u => u.ID).ToArray();
			Console.WriteLine($"users [{string.Join(", ", userIds)}] in a {frame.Rows}x{frame.Cols} label map, floor {show(frame.Floor)} normal {show(frame.FloorNormal)}");
		};
		userTracker.OnNewUser += id => Console.WriteLine($"new user {id}");
		userTracker.OnLostUser += id => Console.WriteLine($"lost user {id}");
		skeletonTracker.OnUpdate += data =>
		{
			foreach (Skeleton skeleton in data.Skeletons)
			{
				// Joints is indexed by JointType, so Head reads element 1.
				Console.WriteLine($"skeleton {skeleton.ID}: head {show(skeleton.Joints[(int)JointType.Head].Real)}");
			}
		};
		gestureRecognizer.OnUpdate += data =>
		{
			foreach (Gesture gesture in data.Gestures)
			{
				Console.WriteLine($"gesture {gesture.Type} by user {gesture.UserID}");
			}
		};
		gestureRecognizer.OnUsersStateChanged += changes =>
		{
			foreach (UserState change in changes.Changes)
			{
				Console.WriteLine($"user {change.UserID} is now {change.State}");
			}
		};
		handTracker.OnUpdate += data =>
		{
			foreach (UserHands hands in data.UsersHands)
			{
				Console.WriteLine($"hands of user {hands.UserId}: left {show(hands.LeftHand)}, right {show(hands.RightHand)}");
			}
		};
		issueTracker.OnUpdate += data =>
		{
			foreach (int id in userIds)
			{
				// Both lookups return null when the user has no such issue; on the native back end
				// a border issue exists only if at least one side is set.
				FrameBorderIssue border = data.GetUserIssue<FrameBorderIssue>(id);
				bool occluded = data.GetUserIssue<OcclusionIssue>(id) != null;
				Console.WriteLine($"issues of user {id}: occluded {occluded}, at border {(border == null ? "none" : $"left {border.Left} right {border.Right} top {border.Top}")}");
			}
			Console.WriteLine($"global occlusion issue: {data.GetIssue<OcclusionIssue>() != null}");
		};

		gestureRecognizer.SetControlStatus(true);
		// Five updates 200 ms apart give the modules about one second of data; on the remote back
		// end each call delivers at most the newest frame of each stream.
		Nuitrack.Run();
		for (int i = 0; i < 5; i++)
		{
			Thread.Sleep(200);
			Nuitrack.Update();
		}

		Nuitrack.SetConfigValue("Example.Value", "42");
		Console.WriteLine($"config Example.Value = '{Nuitrack.GetConfigValue("Example.Value")}'");
		// Flips the mirror state and reads it back; the remote back end ignores SetMirror and
		// always reports false.
		depth.SetMirror(!depth.IsMirror());
		Console.WriteLine($"mirror {depth.IsMirror()}");
		// Converts pixel (10, 20) at depth 1500 to real coordinates and back to projective ones;
		// the remote back end returns zero vectors for both.
		Vector3 real = depth.ConvertProjToRealCoords(10, 20, 1500);
		Console.WriteLine($"pixel (10, 20) at 1500 mm is {show(real)} mm, back {show(depth.ConvertRealToProjCoords(real))}");
		// Starts tracking user ID 1, checks it, stops it and checks again, whether or not such a
		// user is present.
		skeletonTracker.StartTracking(1);
		Console.WriteLine($"tracking user 1: {skeletonTracker.IsTracking(1)}");
		skeletonTracker.StopTracking(1);
		Console.WriteLine($"after stop, tracking user 1: {skeletonTracker.IsTracking(1)}");
		// Destroys every module created above, and on the native back end then releases the
		// runtime.
		Nuitrack.Release();
	}
}
