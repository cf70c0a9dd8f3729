/*
 * Sets its GUIText on start to the build version and user ID.
 */
using UnityEngine;

public class HUDinfo : MonoBehaviour
{
	void Start()
	{
		GetComponent<GUIText>().text = string.Format("v:{0} ID:{1}", GameInfo.AppBuildVersion, GameInfo.UserId);
	}
}
