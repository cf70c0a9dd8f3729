// The device's own identifier (the platform's unique device id); empty when the platform gives none.
using UnityEngine;

public static class DeviceId
{
	public static string id
	{
		get { return SystemInfo.deviceUniqueIdentifier ?? string.Empty; }
	}
}
