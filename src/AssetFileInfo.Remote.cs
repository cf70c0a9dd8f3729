// The other half of AssetFileInfo: where a package that is not shipped with the build is downloaded from.
using System;

public partial class AssetFileInfo
{
	// Remote packages lie on the game server in a folder per platform, for example
	// "http://127.0.0.1:8080/assets/Android/"; FileNameFull adds the file name to it.
	string RemotePathForAsset()
	{
		Uri server = new Uri(GameInfo.Api2Url);
		return server.GetLeftPart(UriPartial.Authority) + "/assets/" + GameInfo.PlatformOSName + "/";
	}
}
