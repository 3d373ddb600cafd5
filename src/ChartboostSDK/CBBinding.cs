namespace ChartboostSDK
{
	/// <summary>
	/// Defines the behavior for displaying the status bar when this SDK is creating a full-screen view.
	/// This setting relates only to iOS; it is ignored on Android.
	/// </summary>
	public enum CBStatusBarBehavior
	{
		/// <summary> Ignore the status bar (this is the default and recommended behavior). </summary>
		Ignore,
		
		/// <summary> Respect the values of UIViewControllerBasedStatusBarAppearance and UIStatusBarHidden in your Info.plist. </summary>
		RespectButtons,

		/// <summary> Respect the Info.plist values and change the visibility of the status bar if needed. </summary>
		Respect
	}

	/// <summary>
	/// Defines the reasons for failure to interpret a click URL from a Chartboost ad unit
	/// </summary>
	public enum CBClickError
	{
		/// <summary> Unable to interpret the URI </summary>
		UriInvalid,
		/// <summary> No activity found to handle Intent </summary>
		UriUnrecognized,
		/// <summary>
		/// Values follow declaration order from 0: UriInvalid 0, UriUnrecognized 1, this member 2,
		/// Internal 3. Adding a member anywhere but the end shifts every value after it.
		/// </summary>
		AgeGateFailure,
		/// <summary> Internal error </summary>
		Internal
	}

	/// <summary>
	/// All the differing types of player progression that can be tracked
	/// </summary>
	public enum CBLevelType {
		/// <summary> Highest level ever played </summary>
		HIGHEST_LEVEL_REACHED = 1, 
		/// <summary> Current area</summary>
		CURRENT_AREA = 2,
		/// <summary> Character level</summary>
		CHARACTER_LEVEL = 3,
		/// <summary> Other sequential numbers, like number of days</summary>
		OTHER_SEQUENTIAL = 4,
		/// <summary> Other nonsequential numbers, like number of missions completed</summary>
		OTHER_NONSEQUENTIAL = 5
	}
}
