/// <summary>
/// Video ad provider that always reports itself unavailable, with plain base initialization.
/// </summary>
public class HeyZapProvider : VideoAdProvider
{
	public override bool isAvailable
	{
		get
		{
			return false;
		}
	}

	public override string providerId
	{
		get
		{
			return "heyzap";
		}
	}

	public override void Initialize()
	{
		base.Initialize();
	}
}
