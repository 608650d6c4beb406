using System.Runtime.CompilerServices;
#if ENABLE_IOS_ON_DEMAND_RESOURCES
using UnityEngine.iOS;
#endif

namespace GameAnalyticsSDK
{
	public enum GAPlatformSignUp
	{
		// The platform for signing up for GameAnalytics
		
		iOS,
		Android
	}
	
	public enum GAPlatform
	{	
		// Platforms for sending events to GameAnalytics

		None,
		iOS,
		Android
		
	}
}
