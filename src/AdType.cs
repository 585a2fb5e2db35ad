/// <summary>
/// The banner kinds passed to Admanager.ShowBannerAd: TopGame is the banner shown while playing,
/// Pause the medium rectangle on the pause screen.
/// </summary>
public enum AdType
{
    TopGame = 1,
    Pause = 2,
}
