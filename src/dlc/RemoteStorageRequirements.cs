// What a bundle storage needs before bundles can be loaded from it.
namespace dlc
{
	using System;

	[Flags]
	public enum RemoteStorageRequirements
	{
		None = 0x0,
		Internent = 0x1
	}
}
