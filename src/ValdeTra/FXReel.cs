/*
 * Turns on exactly the effect objects whose indices are in the list and turns all others off;
 * indices out of range are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValdeTra
{
	public class FXReel : MonoBehaviour {
		public GameObject[] fxObjects;

		public void PlayFX (List<int> tiles2Play) {
			for (int i = 0; i < fxObjects.Length; i++) {
				fxObjects[i].SetActive(false);
				if (tiles2Play.Contains(i)) {
					fxObjects[i].SetActive(true);
				}
			}
		}
	}
}
