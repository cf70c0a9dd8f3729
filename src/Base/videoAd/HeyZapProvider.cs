/*
 * Declares a video ad provider that always reports itself unavailable.
 */
namespace Base.videoAd
{
  public class HeyZapProvider : VideoAdProvider
  {
    public override bool isAvailable { get { return false; } }
    public override string providerId { get { return "heyzap"; } }
  }
}
