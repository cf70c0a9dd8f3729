using System.Collections.Generic;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using ALNOMEX;
using Log = ALNOMEX.Log;

namespace SelnoMex.Test
{
	internal class DolphinActionTest
	{
		/// <summary>
		/// Shared by all GetDayInfo calls and updated in place each time, so earlier callers
		/// holding it see each change.
		/// </summary>
		private static ActionDolphinInfo currentDayInfo;

		/// <summary>
		/// Each GetOverralInfo or GetDayInfo call on a DolphinInfoGetter sets this to that
		/// instance.
		/// </summary>
		public static IDolphinActionLogic logic = new DolphinInfoGetter();

		[DebugMenu("Actions", null, false)]
		private static void ResetActionOnServerSide()
		{
			// Passes no callbacks, so the result is not handled.
			BackEndRequest.CallWithSession("test.promo.subscription.clear", null, null, null);
		}

		[DebugMenu("Actions", null, true)]
		private static void RewindTo28Day()
		{
			// Success triggers ActionDolphin.RefreshAction; errors are only logged.
			BackEndRequest.CallWithSession("test.promo.subscription.rewind", new { days = 28 },
				(json)=>
				{
					ActionDolphin.RefreshAction();
				},
				(x)=>
				{
					Debug.LogError("error:" + x);
				});
		}

		[DebugMenu("Actions", null, true)]
		private static void RewindTo12Day()
		{
			BackEndRequest.CallWithSession("test.promo.subscription.rewind", new { days = 12 },
				(x)=>
				{
					Debug.LogWarning("REWIND OK:" + x);
					ActionDolphin.RefreshAction();
				},
				(x)=>
				{
					Debug.LogError("error:" + x);
				});
		}

		[DebugMenu("Actions", null, true)]
		private static void RewindTo14Day()
		{
			BackEndRequest.CallWithSession("test.promo.subscription.rewind", new { days = 14 },
				(x)=>
				{
					Debug.LogWarning("REWIND OK:" + x);
					ActionDolphin.RefreshAction();
				},
				(x)=>
				{
					Debug.LogError("error:" + x);
				});
		}

		[DebugMenu("Actions", null, true)]
		private static void RewindTo2Day()
		{
			BackEndRequest.CallWithSession("test.promo.subscription.rewind", new { days = 2 },
				(x)=>
				{
					Debug.LogWarning("REWIND OK:" + x);
					ActionDolphin.RefreshAction();
				},
				(x)=>
				{
					Debug.LogError("REWIND error:" + x);
				});
		}

		[DebugMenu("Actions", null, true)]
		private static void RewindToEndOfDay30s()
		{
			// The seconds value sent here is 30.
			BackEndRequest.CallWithSession("test.endday", new { seconds = 30 },
				(y)=>
				{
					UserProfile.Invalidate();
					GUIDailyBonusIcon.UpdateIconState(true);
					Debug.LogWarning("ENDAY OK:" + y);
					// The profile and daily bonus icon are refreshed at once and again 32 seconds
					// later, two seconds after the requested 30 have passed.
					Timer.Delay(32f, ()=>
					{
						UserProfile.Invalidate();
						GUIDailyBonusIcon.UpdateIconState(true);
					});
				},
				(y)=>
				{
					Debug.LogError("END DAY ERROR:" + y);
				});
		}

		[DebugMenu("Actions", null, true)]
		private static void RewindToEndOfDay3s()
		{
			BackEndRequest.CallWithSession("test.endday", new { seconds = 3 },
				(y)=>
				{
					UserProfile.Invalidate();
					GUIDailyBonusIcon.UpdateIconState(true);
					Debug.LogWarning("ENDAY OK:" + y);
					// Same pattern as the 30-second version, with 3 seconds requested and a
					// follow-up refresh after 4.
					Timer.Delay(4f, ()=>
					{
						UserProfile.Invalidate();
						GUIDailyBonusIcon.UpdateIconState(true);
					});
				},
				(y)=>
				{
					Debug.LogError("END DAY ERROR:" + y);
				});
		}

		[DebugMenu("Actions", null, true)]
		private static void Skip1Day()
		{
			// Sends skip = 1 instead of a days value; success triggers
			// ActionDolphin.RefreshAction.
			BackEndRequest.CallWithSession("test.promo.subscription.rewind", new { skip = 1 },
				(json)=>
				{
					ActionDolphin.RefreshAction();
				},
				(x)=>
				{
					Debug.LogError("error:" + x);
				});
		}

		public class DolphinInfoGetter : IDolphinActionLogic
		{
			/// <summary>
			/// These three values live in PlayerPrefs under AD-prefixed keys, so they survive
			/// restarts until GetOverralInfo resets them.
			/// </summary>
			static int selectedCardType { get{ return PlayerPrefs.GetInt("ADCardIndex",0); } set{ PlayerPrefs.SetInt("ADCardIndex",value);}}
			static int currentDay {get{ return PlayerPrefs.GetInt("ADcurrentDay",0); } set{ PlayerPrefs.SetInt("ADcurrentDay",value);}}
			static bool firstStart {get{ return PlayerPrefs.GetInt("ADFirstStart",1)==1; } set{ PlayerPrefs.SetInt("ADFirstStart",value?1:0);}}

			/// <summary>
			/// Values scale with cardType 0, 1 and 2: coins 0, 1000 and 4000; rubies 5, 20 and 50;
			/// items 3, 5 and 7; prices "$5", "$20" and "$50". Every card lasts 30 days, and the
			/// constructor gives 0, 2 and 3 friend helps.
			/// </summary>
			private static ActionDolphinProposeCard Create(int cardType)
			{
				var card = new ActionDolphinProposeCard(cardType,
					30,
					cardType*1000*cardType,
					cardType==0?5:(cardType==1?20:50),
					cardType==0?3:(cardType==1?5:7),
					"$"+(cardType==0?5:(cardType==1?20:50)));

				return card;
			}

			public void GetOverralInfo( System.Action<ActionDolphinProposeInfo> onComplete, System.Action onFail )
			{
				logic = this;

				var info = new ActionDolphinProposeInfo();
				// One day in seconds: 60*60*24 = 86400.
				info.timeDuration = 60*60*24;

				// Starting the offer resets the fake subscription, so the next GetDayInfo reports
				// day 0 and sets production protection again.
				currentDay = 0;
				firstStart = true;

				info.cards = new List<ActionDolphinProposeCard>(){
					Create(0),
					Create(1),
					Create(2)
				};

				// The result arrives after one second, like a network reply.
				Timer.Delay(1f, ()=> onComplete.Fire(info) );
			}

			public void GetDayInfo(System.Action<ActionDolphinInfo> onComplete, System.Action onFail)
			{
				// cardType is set to 0 here, so the day info follows the first card: 0 coins, 5
				// rubies, no friend helps and the three-item chest.
				int cardType = 0;

				logic = this;

				if( DolphinActionTest.currentDayInfo == null )
				{
					DolphinActionTest.currentDayInfo = new ActionDolphinInfo();
				}

				var info = DolphinActionTest.currentDayInfo;
				DolphinInfoGetter.selectedCardType = cardType;

				info.actionTypeIndex = DolphinInfoGetter.selectedCardType;
				info.coins = cardType*1000*cardType;
				// Applies the same "b" price multiplier as the real parser; with cardType 0 the
				// coins stay 0.
				if (ABTester.GetValue("price").ToLower().Equals("b"))
				{
					info.coins *= 10;
				}
				info.rubies = cardType==0?5:(cardType==1?20:50);
				
				// The day is read before the stored counter is incremented, so successive calls
				// report 0, 1, 2 and so on.
				info.day = currentDay;

				DolphinInfoGetter.currentDay++;
				
				info.totalDays = 5;

				info.actionTypeIndex = cardType;

				// Production protection is set only on the first call after GetOverralInfo; later
				// calls keep whatever the shared info already holds.
				if( DolphinInfoGetter.firstStart )
				{
					info.productionProtect = cardType==2?1:0;
					info.productionProtectPresent = cardType==2;
				}

				info.friendsHelp = cardType==0?0:cardType+1;

				switch(cardType)
				{
				case 0:
					info.chestInventory = new List<RewardItem>()
					{
						new RewardItem(QItemType.Inventory,1,"lake"),
						new RewardItem(QItemType.Inventory,1,"broom"),
						new RewardItem(QItemType.Inventory,1,"nails")
					}; break;
				case 1:
					info.chestInventory = new List<RewardItem>()
					{
						new RewardItem(QItemType.Inventory,1,"pick"),
						new RewardItem(QItemType.Inventory,1,"broom"),
						new RewardItem(QItemType.Inventory,1,"lake"),
						new RewardItem(QItemType.Inventory,1,"nails"),
						new RewardItem(QItemType.Inventory,1,"nails")
					}; break;
				default:
					info.chestInventory = new List<RewardItem>()
					{
						new RewardItem(QItemType.Inventory,1,"gloves"),
						new RewardItem(QItemType.Inventory,1,"nails"),
						new RewardItem(QItemType.Inventory,1,"glasses"),
						new RewardItem(QItemType.Inventory,1,"pick"),
						new RewardItem(QItemType.Inventory,1,"broom"),
						new RewardItem(QItemType.Inventory,1,"gloves"),
						new RewardItem(QItemType.Inventory,1,"nails")
					}; break;
				}

				// Cleared after the first call, so later calls skip the protection block until
				// GetOverralInfo sets the flag again.
				DolphinInfoGetter.firstStart = false;

				onComplete.Fire(info);
			}
		}

		public class DolphinProposeInfoGetterFail : IDolphinActionLogic
		{
			public void GetOverralInfo( System.Action<ActionDolphinProposeInfo> onComplete, System.Action onFail)
			{
				// Both lookups call onFail after a one-second delay and never call onComplete.
				Timer.Delay(1f,()=> onFail.Fire() );
			}

			public void SetActionType( int type, System.Action onComplete, System.Action onFail )
			{

			}
			
			public void GetDayInfo(System.Action<ActionDolphinInfo> onGet, System.Action onFail)
			{
				Timer.Delay(1f,()=> onFail.Fire() );
			}
		}
	}
}
