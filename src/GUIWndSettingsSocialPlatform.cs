/// <summary>
/// Social platforms a settings window can refer to, with None meaning no platform.
/// </summary>
public enum GUIWndSettingsSocialPlatform
{
	None,
	Facebook,
	Vkontakte,
	GooglePlayGameServices,
	GameCenter,
	AmazonGameCircle,
	Kakao
}
