/*
 * Fetches the subscription offer and its daily status from the backend and turns the JSON into
 * ActionDolphinProposeInfo and ActionDolphinInfo. GetOverralInfo waits for StoreKit card data to
 * update before parsing. It then fills each card's displayed price and struck-through price from
 * BankCardsInfo. The static logic property holds the active implementation, and each
 * GetOverralInfo call makes the called instance the active one. A failure of either request only
 * invokes onFail.
 */
using ALNOMEX;
using System;
using System.Collections.Generic;
using UnityEngine;
using Log = ALNOMEX.Log;

namespace SelnoMex
{
	public class DolphinActionInfoGetter : IDolphinActionLogic
	{
		/// <summary>
		/// Starts out as an instance of this class; the public setter lets another implementation
		/// take its place.
		/// </summary>
		private static IDolphinActionLogic mLogic = new DolphinActionInfoGetter();
		public static IDolphinActionLogic logic
		{
			get { return mLogic; }
			set { mLogic = value; }
		}
		
		public void GetOverralInfo( Action<ActionDolphinProposeInfo> onComplete, Action onFail )
		{
			logic = this;

			Log.Write("DolphinActionInfoGetter", "GetOverralInfo");

			BackEndRequest.CallWithSession("promos.subscription.infoMain", null, (json)=>
			{
				Log.Write("DolphinActionInfoGetter", "promos.subscription.infoMain json={0}", json );
				
				// Parsing starts only after the card data update succeeds; if the update fails,
				// onFail is called instead of onComplete.
				StoreKit.Instance.UpdateCardsData(()=>
				{
					onComplete.Fire( ParseOverallInfo(json) );
				},
				()=>
				{
					onFail.Fire();
				});
			},
			(result)=>
			{
				Log.Write("DolphinActionInfoGetter", "promos.subscription.infoMain FAILED: {0}", result.fatalError );
				onFail.Fire();
			} );
		}

		public void GetDayInfo(Action<ActionDolphinInfo> onComplete, Action onFail)
		{
			BackEndRequest.CallWithSession("promos.subscription.infoDaily", null, (json)=>
			{
				onComplete.Fire( ParseDayInfo(json) );
			},
			(x)=>
			{
				onFail.Fire();
			} );
		}

		#region IDolphinLogic

		private ActionDolphinProposeInfo ParseOverallInfo(JsonObject json)
		{
			Log.Write("DolphinActionInfoGetter", "ParseOverallInfo");

			ActionDolphinProposeInfo info = new ActionDolphinProposeInfo();

			info.timeDuration = json.GetInt("buyTimeRemain", 0);

			// Without a promos object the method returns null, which
			// ActionDolphinPropose.StartAction takes as a signal to stop the offer.
			JsonObject cards = json.GetObject("promos",null);

			if( cards != null )
			{
				info.cards = new List<ActionDolphinProposeCard>();

				// Cards are read as horn1, horn2 and onward until the first missing key, so the
				// numbering must be consecutive; card indexes start at 1.
				int n = 1;
				while( cards.Contains("horn"+n) )
				{
					info.cards.Add( new ActionDolphinProposeCard(cards["horn"+n] as Dictionary<string,object>,n) );
					n++;
				}

				foreach(var card in info.cards)
				{
					BankCardData data = BankCardsInfo.Info.GetById(card.productId);

					if(data!=null)
					{
						Log.Write("DolphinActionInfoGetter", "ParseOverallInfo productId={0} priceDisplayed={1}", card.productId, data.priceDisplayed );

						card.cardPrice = data.priceDisplayed;

						// A card whose index has no multiplier in dolphinStrikedPrice gets an
						// empty struck price. With a multiplier of 2 and a priceValue of 4.99, the
						// struck price is 9.98 and the discount is 100 - round(100/2) = 50
						// percent.
						if(card.cardIndex>0 && card.cardIndex <= SettingData.dolphinStrikedPrice.Length)
						{
							float priceVal = data.priceValue * SettingData.dolphinStrikedPrice[card.cardIndex-1];

							card.cardPriceDiscountPercents = 100 - Mathf.RoundToInt( 100 / SettingData.dolphinStrikedPrice[card.cardIndex-1] );

							// The currency code goes after the number when the displayed price
							// starts with a digit, and before it otherwise.
							if( char.IsDigit( card.cardPrice.ToCharArray()[0] ) )
							{
								card.strikedPrice = priceVal + " " + data.currencyCode;
							}
							else
							{
								card.strikedPrice = data.currencyCode + priceVal;
							}
						}
						else
						{
							card.strikedPrice = string.Empty;
						}
					}
				}

				return info;
			}

			return null;
		}

		private ActionDolphinInfo ParseDayInfo(JsonObject json)
		{
			ActionDolphinInfo info = new ActionDolphinInfo();

			info.day = json.GetInt("day", 0);
			info.daysLeft = json.GetInt("days_left", 0);
			info.totalDays = json.GetInt("total_days", 0);
			info.timeRemain = json.GetFloat("time_start", 0);

			// productionProtectPresent is set only when the key exists.
			if( json.Contains("manufacture_protects") )
			{
				info.productionProtectPresent = true;
				info.productionProtect = json.GetInt("manufacture_protects",0);
			}
			else
			{
				info.productionProtect = 0;
			}
				
			if( json.Contains("friend_helps") )
			{
				info.friendsHelp = int.Parse( json.GetString("friend_helps",null) );
			}

			string type = json.GetString("type",null);

			// The last character of type is parsed as a number and made zero-based, so a type
			// ending in 3 gives index 2.
			info.actionTypeIndex = int.Parse(type.Substring( type.Length-1 )) - 1;
			
			var bonuses = json.GetArray("bonuses",null);
			
			info.chestInventory = new List<RewardItem>();

			foreach( var val in bonuses )
			{
				RewardItem item = new RewardItem(val as Dictionary<string,object>);

				// Coins and rubies are stored as totals on the info, and every other bonus goes
				// into chestInventory; a repeated coin or ruby entry overwrites the earlier one.
				switch(item.type)
				{
				case QItemType.Coins:
					info.coins = item.count;
					if (ABTester.GetValue("price").ToLower().Equals("b"))
					{
						info.coins *= 10;
					}
					break;
				case QItemType.Rubies:
					info.rubies = item.count;
					break;
				default:
					info.chestInventory.Add(item);
					break;
				}
			}

			return info;
		}

		#endregion
	}
}
