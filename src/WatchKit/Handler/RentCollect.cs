/*
 * Builds the watch screen for rent from residence buildings. It shows the summed rent of buildings
 * whose rent collection is complete and a progress bar of ready over total. When at least one is
 * ready, it offers an action that clicks the balloon on each ready building.
 */
using System;
using System.Collections.Generic;
using WatchKit.Display;

namespace WatchKit.Handler
{
	 class RentCollect : BaseHandler
	{
		public RentCollect() : base("rent", 900, 0xFF00D2FF)
		{
		}

		protected  void collectRent()
		{
			List<ITileBuilding> augments =  BaseHandler.GetBuildings(BuildingTypeEnum.RESIDENCE);
            foreach (ITileBuilding building in augments)
				if (building.BuildState == BuildingState.RENT_COLLECTION_COMPLETE)
				{
					var baloon = building.baloon;
					if (baloon != null)
						baloon.Click();
				}
		}

		protected override void process(IWatchKitContext context)
		{
            List<ITileBuilding> buildings = BaseHandler.GetBuildings(BuildingTypeEnum.RESIDENCE);
			int total = buildings.Count;
			int ready = 0;
			int sumRent = 0;
            foreach (ITileBuilding building in buildings)
				if (building.BuildState == BuildingState.RENT_COLLECTION_COMPLETE)
				{
					// Each ready building's rent depends on its own happiness.
					sumRent += Utilities.GetRentForHappiness(building.Happiness, building);
					ready++;
				}
			Action action = ready <= 0 ? null : (Action) collectRent;

			WatchScreen res = createScreen(action, StringConverter.ToString(sumRent));
			if (total > 0)
			{
				WatchScreenProgress progress = createProgress();
				progress.leftText = LocalizeText("progress_left", new { ready });
				progress.rigthText = StringConverter.ToString(total);
				// Integer division truncates, so 2 ready of 3 gives 666; total is above zero here.
				progress.promilles = ready*1000/total;
				res.progress = progress;
			}

			context.AddScreen(res);
		}
	}
}
