/*
 * Declares named values for gesture kinds and for user presence states.
 */
namespace nuitrack
{
	public enum GestureType
	{
		GestureWaving,
		GestureSwipeLeft,
		GestureSwipeRight,
		GestureSwipeUp,
		GestureSwipeDown,
		GesturePush
	};


	public enum UserStateType
	{
		UserIsAbsent,
		UserInScene,
		UserActive
	};
}
