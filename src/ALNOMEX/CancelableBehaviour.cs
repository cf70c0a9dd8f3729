// Owns a CancelableBunch for its game object and cancels it when the object is destroyed.
using UnityEngine;

namespace ALNOMEX
{
	public class CancelableBehaviour : MonoBehaviour
	{
		readonly CancelableBunch mBunch = new CancelableBunch();

		public CancelableBunch bunch { get { return mBunch; } }

		void OnDestroy()
		{
			mBunch.Cancel();
		}
	}
}
