/*
 * Keeps a registry of social network providers and answers queries over it: by exact runtime type,
 * by provider id, by capability flags, and by availability or login state. Providers enter only
 * through AddProvider, which initializes each one and stores it both in an ordered list and in an
 * id-keyed map. List order therefore decides which provider wins in the first-match searches.
 * Logout and activity start are broadcast across the list, and LogoutAllExceptProvider can poll on
 * a timer until the other providers report logged out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

#region Extension
public class SocialManager : ScriptableObject {
	public enum Activity { INVITE }
	public static class ActivityKind { public const uint requestForHelp = (uint)SocialActivityType.AskFriendsRepairBuild; }
	
	#region Providers
	/// <summary>
	/// Registration order matters: GetFirstAvailable, GetProviderToConnect and GetUserName(Type[])
	/// return the first match in this list.
	/// </summary>
	private List<SocialProvider> providers = new List<SocialProvider>();
	/// <summary>
	/// Keyed by providerId. A provider of a different type with the same id replaces the earlier
	/// entry here, while both stay in the list.
	/// </summary>
	private Dictionary<string, SocialProvider> _namedProviders = new Dictionary<string, SocialProvider>();
	
	/// <summary>
	/// Defaults to false, so StartActivity does nothing until something sets it.
	/// </summary>
	public bool ActivitiesEnabled {
		get;
		set;
	}
	
	/// <summary>
	/// Rejects a provider whose exact runtime type is already registered, logging an error and
	/// skipping Initialize. A subclass of a registered type counts as a different type.
	/// </summary>
	public void AddProvider(SocialProvider provider) {
		if (providers.Find(item => item.GetType() == provider.GetType()) != null) {
			ALNOMEX.Log.Error("Provider: " + provider.ToString() + " already exist.");
			return;
		}
		provider.Initialize();
		providers.Add(provider);
		_namedProviders[provider.providerId] = provider;
	}
	
	public string GetAnyEmail()
	{
		foreach(var p in providers)
		{
			var e = p.GetUserEmail();
			if(! string.IsNullOrEmpty(e)) return e;
		}
		return null;
	}
	
	public SocialProvider GetProvider(string id) {
		
		SocialProvider result;
		// TryGetValue leaves result null for an unknown id. A null id makes Dictionary throw
		// ArgumentNullException.
		_namedProviders.TryGetValue(id, out result);
		return result;
	}
	
	/// <summary>
	/// Matches the exact type T with GetType, so asking for a base class of a registered provider
	/// finds nothing and logs an error.
	/// </summary>
	public T GetProvider<T>() where T : SocialProvider {
		SocialProvider provider = providers.Find(item => item.GetType() == typeof(T));
		if(provider == null) {
			ALNOMEX.Log.Error("Provider: " + typeof(T).Name + " does not exist.");
			return null;
		}
		return provider as T;
	}

	/// <summary>
	/// Returns providers holding every requested flag. For example, asking for Friends keeps a
	/// provider whose caps are Friends plus other bits, but drops one lacking Friends. None returns
	/// the list itself.
	/// </summary>
	public IEnumerable<SocialProvider> GetProviders(SocialCaps caps = SocialCaps.None) {
		if (caps == SocialCaps.None) {
			return providers;
		} else {
			return providers.Where(p => (p.caps & caps) == caps);
		}
	}
	
	public SocialProvider GetProvider(Type provType, bool onlyIfLogined = false) {
		var provider = providers.Find(item => item.GetType() == provType);
		if (provider == null) {
			return null;
		}
		if(onlyIfLogined) {
			if(provider.IsLogined) {
				return provider;
			} else {
				return null;
			}
		} else {
			return provider;
		}
	}
	
	public SocialProvider GetProviderToConnect() {
		// Ищем другой провайдер с друзьями, кроме фб
		SocialProvider result = providers.FirstOrDefault(p => p.IsAvailable && ((p.caps & SocialCaps.Friends) == SocialCaps.Friends) && p.providerId != "fb");
		// Если его нет, находим любой
		if (result != null) {
			return result;
		} else {
			// First throws InvalidOperationException when no available provider has the Friends
			// flag, so this path yields an exception rather than null.
			return providers.First(p => p.IsAvailable && ((p.caps & SocialCaps.Friends) == SocialCaps.Friends));
		}
	}

	// Доступен (включен в настройках и не отсутсвует)
	public bool IsProviderAvailable<T>() where T : SocialProvider
	{
		var provider = this.GetProvider<T>();
		if(provider == null) return false;
		return provider.IsAvailable;
	}
	public SocialProvider GetFirstAvailable(SocialCaps caps = SocialCaps.None)
	{
		foreach (var provider in providers)
			if(provider.IsAvailable) {
				// With None any available provider qualifies; otherwise every requested flag must
				// be present, as in GetProviders.
				if(caps == SocialCaps.None) 
					return provider;
				else if((caps & provider.caps) == caps) 
					return provider;
			}
		return null;
	}
	
	// Залогинен ?
	public bool IsProviderLogined<T>() where T : SocialProvider {
		var provider = providers.Find(item => item.GetType() == typeof(T));
		if(provider == null) {
			ALNOMEX.Log.Error("Provider: " + typeof(T).Name + " does not exist.");
			return false;
		}
		// A registered but unavailable provider reports false here, even if it is still logged in.
		return provider.IsAvailable && provider.IsLogined;
	}

	public void LogoutProvider<T>() where T : SocialProvider {
		var provider = providers.Find(item => item.GetType() == typeof(T));
		if(provider == null) {
			ALNOMEX.Log.Error("Provider: " + typeof(T).Name + " does not exist.");
			return;
		}
		provider.Logout();
	}
	
	/// <summary>
	/// Logs out every provider whose id differs from providerId; the default null spares no
	/// provider with a non-null id.
	/// </summary>
	public void LogoutAllExceptProvider(string providerId = null, Action onComplete = null) {
		foreach(var provider in providers) {
			
			if(provider.providerId != providerId) {
				provider.Logout();
			}
		}
		// Without a callback there is nothing to wait for, so no polling is scheduled.
		if(onComplete == null)
			return;
		
		// Waiting async..
		Action waiter = null;
		// Re-checks every 0.2 seconds and reschedules itself while any other non-stub provider
		// still reports IsLogined. onComplete runs on the first pass where none does; if one never
		// logs out, polling continues indefinitely.
		waiter = () => {
			foreach(var provider in providers) 
			{
				if(provider.providerId != providerId) {
					if(provider.IsLogined) {
						if(provider is StubSocialProvider) {
							// учитываем что после LogOut остается на большинстве соц сетей залогиненных StubSocialProvider
						} else {
							Timer.Delay(0.2f, waiter);
							return;
						}
					}
				}
			}
			onComplete();
		};
		Timer.Delay(0.2f, waiter);
	}

	// Включен
	public bool IsProviderEnabled<T>() where T : SocialProvider {
		var provider = providers.Find(item => item.GetType() == typeof(T));
		if(provider == null) {
			ALNOMEX.Log.Error("Provider: " + typeof(T).Name + " does not exist.");
			return false;
		}
		return provider.IsAvailable && provider.IsEnabled && provider.IsLogined;
	}
	
	public bool IsAnyProviderLogined(SocialCaps caps = SocialCaps.None) {
		foreach (SocialProvider provider in providers) {
			// With the default None, (caps & None) == None is always true, so any logged-in
			// provider counts; availability is not checked here.
			if(((provider.caps & caps) == caps) && (provider.IsLogined)) {
				return true;
			}
		}
		return false;
	}

	public string GetUserId<T>() where T : SocialProvider {
		var provider = providers.Find(item => item.GetType() == typeof(T));
		if(provider == null) {
			ALNOMEX.Log.Error("Provider: " + typeof(T).Name + " does not exist.");
			return null;
		}
		// Requires both availability and login; otherwise the result is null, the same as for a
		// missing provider.
		return provider.IsAvailable && provider.IsLogined ? provider.UserId : null;
	}

	public string GetUserName<T>() where T : SocialProvider {
		var provider = providers.Find(item => item.GetType() == typeof(T));
		if(provider == null) {
			ALNOMEX.Log.Error("Provider: " + typeof(T).Name + " does not exist.");
			return null;
		}
		return provider.IsAvailable && provider.IsLogined ? provider.UserName : null;
	}

	public void SetProviderEnabled<T>(bool isEnabled) where T : SocialProvider {
		var provider = providers.Find(item => item.GetType() == typeof(T));
		if(provider == null) {
			ALNOMEX.Log.Error("Provider: " + typeof(T).Name + " does not exist.");
			return;
		}
		provider.SetEnabled(isEnabled);
	}

	#endregion
	
	#region Activity
	/// <summary>
	/// Forwards to every provider, and each one applies its own enabled, login, initialization and
	/// registration checks.
	/// </summary>
	public void StartActivity(uint activityId, Dictionary<string, string> parameters = null, bool? enabledOverride = null) {
		if(ActivitiesEnabled)
			foreach (SocialProvider provider in providers) {
				provider.StartActivity(activityId, parameters, enabledOverride);
			}
	}
	#endregion

	public void Init()
	{
		ALNOMEX.Log.Write("SocialManager", "Init");
	}

    /// <summary>
    /// Gets my name in first found available provider with prioritized order.
    /// If providerPriorities isn't nul then get it from provider specified in the list.
    /// If providerPriorities is null then get it from first available providers
    /// </summary>
    /// <returns>The user name.</returns>
    /// <param name="providerPriorities">Provider priorities.</param>
	internal string GetUserName(Type[] providerPriorities = null)
    {
        // Null priorities means every registered type in list order. Only logged-in providers
        // count, and IsAvailable is not checked. An empty name falls through: with [A, B], a
        // logged-in A with an empty name moves on to B.
        foreach (var type in providerPriorities ?? providers.ConvertAll(x=>x.GetType()).ToArray())
        {
            var provider = GetProvider(type, true);
            if (provider == null) continue;
            var userName = provider.UserName;
            if (string.IsNullOrEmpty(userName)) continue;
            return userName;
        }
        return null;
    }
}
#endregion
