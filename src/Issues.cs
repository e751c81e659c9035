namespace nuitrack
{
	public abstract class Issue
	{
	}
}

namespace nuitrack.issues
{
	public abstract class IssuesData
	{
		/// A global issue of type T, or null.
		public abstract T GetIssue<T>() where T : Issue;

		/// An issue of type T of the user, or null.
		public abstract T GetUserIssue<T>(int userId) where T : Issue;
	}

	/// The user is cut by the frame's left, right or top border.
	public class FrameBorderIssue : Issue
	{
		public bool Left { get; private set; }
		public bool Right { get; private set; }
		public bool Top { get; private set; }

		public FrameBorderIssue(bool left, bool right, bool top)
		{
			Left = left;
			Right = right;
			Top = top;
		}
	}

	/// The user is partly hidden by another object.
	public class OcclusionIssue : Issue
	{
	}
}
