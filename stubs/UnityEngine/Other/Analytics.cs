// Stand-in for the Unity engine (UnityEngine.Analytics): Analytics.SetUserGender, Gender, AnalyticsResult. Nothing is sent; the value is kept.
namespace UnityEngine.Analytics
{
	public enum Gender
	{
		Male = 0,
		Female = 1,
		Unknown = 2
	}

	public enum AnalyticsResult
	{
		Ok = 0,
		NotInitialized = 1,
		AnalyticsDisabled = 2,
		TooManyItems = 3,
		SizeLimitReached = 4,
		TooManyRequests = 5,
		InvalidData = 6,
		UnsupportedPlatform = 7
	}

	public static class Analytics
	{
		static Gender userGender = Gender.Unknown;

		public static AnalyticsResult SetUserGender(Gender gender)
		{
			userGender = gender;
			return AnalyticsResult.Ok;
		}
	}
}
