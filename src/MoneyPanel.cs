// The game's money panel of a window or the HUD: the amount label, the icon that flying coins aim at, and the plus mark for buying holiday money.
using UnityEngine;

public class MoneyPanel : MonoBehaviour
{
	public tk2dTextMeshEffect label;
	public Transform icon;
	public GameObject holidayPanelPlusMarker;
}
