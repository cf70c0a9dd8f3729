/*
 * Hands out the shared IStoreKit, which is always the Android singleton created on first access,
 * and runs a callback once that store is idle. WaitForReady polls isBusy at each frame end on the
 * persistent object and returns a handle that stops the polling. The class's own IStoreKit methods
 * never report busy, complete refreshes at once and grant a product after a debug delay.
 */
using System;
using System.Collections;
using ALNOMEX;
using UnityEngine;
using Object = UnityEngine.Object;


public class StoreKitProvider : IStoreKit
	{
	    private static IStoreKit _storeKit;

        public static IStoreKit storeKit
        {
            get
            {
                if(_storeKit == null)
                {
                    _storeKit = StoreKitAndroid.Instance;
                }
				Log.Trace("StoreKitProvider storeKit=" + _storeKit.GetType().Name);

                return _storeKit;
            }
        }

		public static CancelAction WaitForReady(Action onReady)
		{
			Coroutine co = PersistentGameObject.Instance.StartCoroutine(WaitForReadyCo(onReady));

			return new CancelAction(()=>
			{
				if (co != null)
				{
					PersistentGameObject.Instance.StopCoroutine(co);
				}
			});
		}

		private static IEnumerator WaitForReadyCo(Action onReady)
		{
			Log.Write("Info", "WaitForReadyCo start storeKit.isBusy() = " + storeKit.isBusy());
			// Checked once per frame; onReady fires exactly once, when isBusy first returns false.
			while (storeKit.isBusy())
			{
				yield return new WaitForEndOfFrame();
			}

			Log.Write("Info", "WaitForReadyCo end storeKit.isBusy() = " + storeKit.isBusy());
			onReady.Fire();
		}

		bool IStoreKit.isBusy()
		{
			return false;
		}

		void IStoreKit.UpdateInventoryWithCompletion(Action updCompleted, Action updFailed, bool silent)
		{
			updCompleted.Fire();
		}

		void IStoreKit.Purchase(string product, Action DelegateSuccess, Action DelegateFaild)
		{
			Timer.Delay(BackendProviderUnityEngine.DebugDelay, () =>
				{
				StoreKit.ProvideContent(product);
                DelegateSuccess.Fire();
				});
        }
	}
