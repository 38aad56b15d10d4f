// Stand-in for the ad service: no banner is ever shown, so it takes no room on the screen.
public static class CallAds
{
	public static int BANNER_HEIGHT = 0;

	public static void HideBanner() { }
}

public static class CallAdsRabbit
{
	public static void HideBanner() { }
}
