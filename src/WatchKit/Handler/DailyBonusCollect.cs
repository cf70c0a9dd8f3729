/*
 * Declares the "db" handler, whose process step adds no screen.
 */
namespace WatchKit.Handler
{
	 class DailyBonusCollect : BaseHandler
	{
		public DailyBonusCollect() : base("db", 700, 0xFFAABBDD)
		{
		}

		protected override void process(IWatchKitContext context)
		{
		}
	}
}
