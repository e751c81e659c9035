using System;
using System.Linq;
using nuitrack;
using nuitrack.issues;
using Xunit;

// Through the native stand-in: users 1 and 2 appear on the first update; see stubs/nuitrack/nuitrack.c.
public class NativeModuleTests : IDisposable
{
	public NativeModuleTests()
	{
		Nuitrack.Init();
		Nuitrack.Run();
	}

	public void Dispose()
	{
		Nuitrack.Release();
	}

	[Fact]
	public void DepthSensorMirrorsFramesAndConvertsBothWays()
	{
		DepthSensor depth = DepthSensor.Create();
		DepthFrame frame = null;
		depth.OnUpdate += f => frame = f;
		depth.SetMirror(true);
		Nuitrack.Update();

		Assert.True(depth.IsMirror());
		Assert.Equal((48, 64, 1UL), (frame.Rows, frame.Cols, frame.ID));
		// mirrored, the first pixel shows the last column: 1000 + frame 1 + column 63
		Assert.Equal(1064, BitConverter.ToUInt16(frame.Data, 0));
		Assert.Equal(frame.Data, depth.GetDepthFrame().Data);

		Assert.Equal(64, depth.GetOutputMode().XRes);
		Vector3 real = depth.ConvertProjToRealCoords(10, 20, 1500);
		Assert.Equal(real, depth.ConvertProjToRealCoords(new Vector3(10, 20, 1500)));
		Vector3 proj = depth.ConvertRealToProjCoords(real);
		Assert.Equal(proj, depth.ConvertRealToProjCoords(real.X, real.Y, real.Z));
		Assert.Equal(10, proj.X, 3);
		Assert.Equal(20, proj.Y, 3);
		Assert.Equal(1500, proj.Z, 3);
	}

	[Fact]
	public void UserTrackerGivesUsersLabelsFloorAndNewUsers()
	{
		UserTracker tracker = UserTracker.Create();
		UserFrame frame = null;
		int[] newUsers = new int[0];
		tracker.OnUpdate += f => frame = f;
		tracker.OnNewUser += id => newUsers = newUsers.Append(id).ToArray();
		Nuitrack.Update();

		Assert.Equal(new[] { 1, 2 }, newUsers);
		Assert.Equal(new[] { 1, 2 }, frame.Users.Select(u => u.ID));
		Assert.Equal(0.25f, frame.Users[0].Occlusion);
		// user 1 stands in columns 8 to 23 from row 10 on
		Assert.Equal(1, BitConverter.ToUInt16(frame.Data, (10 * 64 + 8) * 2));
		Assert.Equal(0, BitConverter.ToUInt16(frame.Data, (10 * 64 + 7) * 2));
		Assert.Equal(1, frame.FloorNormal.Y);
		Assert.Equal(frame.Data, tracker.GetUserFrame().Data);
	}

	[Fact]
	public void SkeletonTrackerGivesOnlyTrackedUsers()
	{
		SkeletonTracker tracker = SkeletonTracker.Create();
		SkeletonData data = null;
		tracker.OnUpdate += d => data = d;
		tracker.SetAutoTracking(false);
		Nuitrack.Update();
		Assert.Empty(data.Skeletons);

		tracker.StartTracking(2);
		Nuitrack.Update();
		Assert.False(tracker.IsAutoTracking());
		Assert.True(tracker.IsTracking(2));
		Assert.False(tracker.IsTracking(1));
		Skeleton skeleton = Assert.Single(data.Skeletons);
		Assert.Equal(2, skeleton.ID);
		// joint j of user id stands at (100 id + 10 j, frame, 2000)
		Assert.Equal(new Vector3(210, 2, 2000), skeleton.Joints[(int)JointType.Head].Real);
		Assert.Equal(JointType.RightFoot, tracker.GetSkeletons().Skeletons[0].Joints[24].Type);

		tracker.StopTracking(2);
		Nuitrack.Update();
		Assert.Empty(data.Skeletons);
	}

	[Fact]
	public void GestureRecognizerFollowsControlStatus()
	{
		GestureRecognizer recognizer = GestureRecognizer.Create();
		GestureData gestures = null;
		UsersStateChanges changes = null;
		UsersGesturesState state = null;
		recognizer.OnUpdate += d => gestures = d;
		recognizer.OnUsersStateChanged += c => changes = c;
		recognizer.OnGesturesUpdate += s => state = s;
		Nuitrack.Update();
		Assert.Null(gestures);
		Assert.All(changes.Changes, c => Assert.Equal(UserStateType.UserInScene, c.State));

		recognizer.SetControlStatus(true);
		Nuitrack.Update();
		Assert.Equal(new[] { 1, 2 }, changes.Changes.Where(c => c.State == UserStateType.UserActive).Select(c => c.UserID));
		// user id makes gesture (frame + id) % 6
		Assert.Equal(GestureType.GestureSwipeUp, gestures.Gestures[0].Type);
		Assert.Equal(UserStateType.UserActive, state.Users[1].State.State);
		Assert.Equal(GestureType.GestureSwipeDown, state.Users[1].Gestures[0].Type);
	}

	[Fact]
	public void HandTrackerGivesNullForAnAbsentHand()
	{
		HandTracker tracker = HandTracker.Create();
		HandTrackerData data = null;
		tracker.OnUpdate += d => data = d;
		Nuitrack.Update();

		Assert.Equal(0.25f, data.UsersHands[0].LeftHand.Value.X);
		Assert.Equal(2, data.UsersHands[1].UserId);
		Assert.Null(data.UsersHands[1].LeftHand);
		Assert.NotNull(data.UsersHands[1].RightHand);
	}

	[Fact]
	public void IssueTrackerAnswersPerUser()
	{
		IssueTracker tracker = IssueTracker.Create();
		IssuesData data = null;
		tracker.OnUpdate += d => data = d;
		Nuitrack.Update();

		FrameBorderIssue border = data.GetUserIssue<FrameBorderIssue>(1);
		Assert.Equal((true, false, true), (border.Left, border.Right, border.Top));
		Assert.NotNull(data.GetUserIssue<OcclusionIssue>(1));
		Assert.Null(data.GetUserIssue<FrameBorderIssue>(2));
		Assert.Null(data.GetUserIssue<OcclusionIssue>(2));
	}

	[Fact]
	public void UpdateOfOneModuleDeliversToItOnly()
	{
		DepthSensor depth = DepthSensor.Create();
		UserTracker users = UserTracker.Create();
		int depthFrames = 0, userFrames = 0;
		depth.OnUpdate += f => depthFrames++;
		users.OnUpdate += f => userFrames++;

		Nuitrack.Update(depth);
		Assert.Equal((1, 0), (depthFrames, userFrames));
		Nuitrack.WaitUpdate(users);
		Assert.Equal((1, 1), (depthFrames, userFrames));
		Nuitrack.Update();
		Assert.Equal((2, 2), (depthFrames, userFrames));
	}
}
