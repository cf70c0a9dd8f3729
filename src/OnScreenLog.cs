/*
 * Static log entry points that do nothing; VisibleAnyway always reads false.
 */
using UnityEngine;

public class OnScreenLog : MonoBehaviour
{
	public static void AddLine(string str)
	{

	}

	public static bool VisibleAnyway
	{
		get { return false; }
		set
		{
		}
	}
}
