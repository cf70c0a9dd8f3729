/// <summary>
/// Type of device
/// </summary>
public enum Device
{
	/// <summary>
	/// Implicit values from 0, so only appending keeps stored numbers valid.
	/// </summary>
	iPhone3GS, iPhoneRetina, iPad, iPadRetina
}

/// <summary>
/// Targetted platform
/// </summary>
public enum TargetPlatform {iOS, Android, OSX, Windows}
