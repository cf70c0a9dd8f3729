/*
 * Declares the "friends" handler, whose process step adds no screen.
 */
namespace WatchKit.Handler
{
	 class FriendHelp : BaseHandler
	{
		public FriendHelp() : base("friends", 1100, 0xFFBBAACC)
		{
		}

		protected override void process(IWatchKitContext context)
		{
		}
	}
}
