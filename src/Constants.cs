/// <summary>
/// AdMob ad unit ids: AdMob's public test units, which serve test ads only.
/// </summary>
public static class Constants
{
	public const string AdmobBannerAdUnitId = "ca-app-pub-3940256099942544/6300978111";
	public const string ADMOB_INTERSTITIAL_ADUNIT_ID = "ca-app-pub-3940256099942544/1033173712";
	public const string REWARD_VIDEO_ADMOB_ADUNIT_ID = "ca-app-pub-3940256099942544/5224354917";
}
