/*
 * Declares the "rubies" handler, whose process step adds no screen.
 */
namespace WatchKit.Handler
{
	 class RubiesFromTurtleCollect : BaseHandler
	{
		public RubiesFromTurtleCollect() : base("rubies", 800, 0xFFFE0000)
		{
		}

		protected override void process(IWatchKitContext context)
		{
		}
	}
}
