// The game's own preferences (user id, token, referrer ...): keys of DataVault, so they are kept with the save and go when a state is loaded or the user cleared.
namespace ALNOMEX
{
	public static class PlayerPrefs
	{
		public static int GetInt(string key, int defaultValue = 0)
		{
			return DataVault.GetInt32(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			DataVault.SetValue(key, value);
		}

		public static string GetString(string key, string defaultValue)
		{
			return DataVault.GetString(key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			DataVault.SetValue(key, value);
		}

		public static bool TryGetString(string key, ref string value)
		{
			string stored;
			if (!DataVault.TryGetValue(key, out stored))
				return false;
			value = stored;
			return true;
		}

		public static void DeleteKey(string key)
		{
			DataVault.Remove(key);
		}

		// True the first time it is asked for a key, false after that.
		public static bool UseOnce(string key)
		{
			if (DataVault.Contains(key))
				return false;
			DataVault.SetValue(key, true);
			return true;
		}

		public static void Clear()
		{
			DataVault.Clear();
		}
	}
}
