/*
 * Builds the watch screen for happiness from business buildings. It shows the happiness percentage
 * from Analytics and a progress bar of buildings whose happiness production is complete. When at
 * least one is ready, it also offers an action that clicks the balloon on each such building.
 */
using System;
using System.Collections.Generic;
using WatchKit.Display;

namespace WatchKit.Handler
{
	 class HappyCollect : BaseHandler
	{
		public HappyCollect() : base("happy", 1100, 0xFFFCFF00)
		{
		}

		/// <summary>
		/// Rechecks states when the action runs and skips buildings without a balloon.
		/// </summary>
		protected  void collectHappines()
		{
			List<ITileBuilding> augments =  GetBuildings(BuildingTypeEnum.BUSINESS);
			foreach (ITileBuilding buliding in augments)
				if (buliding.BuildState == BuildingState.HAPPINESS_PRODUCTION_COMPLETE)
				{
					IBaloon baloon = buliding.baloon;
					if (baloon != null)
						baloon.Click();
				}
		}

		protected override void process(IWatchKitContext context)
		{
			List<ITileBuilding> buildings = GetBuildings(BuildingTypeEnum.BUSINESS);

			int total = buildings.Count;
			int ready = 0;
			foreach (ITileBuilding building in buildings)
				if (building.BuildState == BuildingState.HAPPINESS_PRODUCTION_COMPLETE)
					ready++;

			Action action = ready <= 0 ? null : (Action) collectHappines;


			WatchScreen res = createScreen(action, Analytics.CalcHappiness()+"%");
				
			// Progress is shown only with buildings, which keeps total above zero. Promilles are
			// whole thousandths, so 3 of 8 gives 375.
			if (total > 0)
			{

				var progress = new WatchScreenProgress();


				progress.description = LocalizeText("progress");
				progress.leftText = LocalizeText("progress_left", new { ready });
				progress.rigthText = StringConverter.ToString(total);
				progress.promilles = ready*1000/total;
				res.progress = progress;
			}

			context.AddScreen(res);
		}
	}
}
