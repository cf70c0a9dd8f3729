// Log calls for ILogHelper classes: each line is tagged with the calling object's type name.
namespace ALNOMEX
{
	public static class LogHelperExtenstion
	{
		public static void trace(this ILogHelper helper, string message)
		{
			Log.Write(Tag(helper), message);
		}

		public static void error(this ILogHelper helper, string message)
		{
			Log.Error(Tag(helper) + ": " + message);
		}

		static string Tag(ILogHelper helper)
		{
			return helper == null ? "null" : helper.GetType().Name;
		}
	}
}
