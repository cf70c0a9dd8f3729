/*
 * Carries the offer's remaining duration and its cards. It saves them as cardsCount plus one child
 * storage per card, named card0, card1 and so on, so Restore can rebuild the list in the same
 * order.
 */
using System;
using System.Collections.Generic;
public sealed class ActionDolphinProposeInfo : IInfo
{
	public float timeDuration{ get; set; }
	public List<ActionDolphinProposeCard> cards { get; set; }

	public void Store(IInfoStorage storage)
	{
		storage.SetValue("timeDuration", timeDuration );
		
		storage.SetValue("cardsCount",cards.Count);
		for(int i=0;i<cards.Count ;i++)
		{
			IInfoStorage childStorage = storage.CreateChild("card"+i);
			cards[i].Store( childStorage );
		}
	}

	public void Restore(IInfoStorage storage)
	{
		timeDuration = storage.GetFloat("timeDuration",0);
		
		// A missing count yields 0 and an empty, non-null list.
		int count = storage.GetInt32("cardsCount",0);
		
		cards = new List<ActionDolphinProposeCard>();
			
		if(count>0)
		{
			for(int i=0;i<count ;i++)
			{
				ActionDolphinProposeCard card = new ActionDolphinProposeCard();
				card.Restore( storage.GetChild("card"+i,true) );

				cards.Add(card);
			}
		}
	}
}
