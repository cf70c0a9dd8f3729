/*
 * Manages social providers: adds them, logs in, and enables or disables each one with a bool
 * result. It reports whether it is busy or showing GUI.
 */
using System;

public interface ISocialRelateService
{
	bool isBusy { get; }
	bool isGUIShowing { get; }

	void AddProvider(SocialProvider provider);
	void Login(SocialProvider provider, Action<bool> onComplete);
	void Toggle(SocialProvider provider, bool enable, Action<bool> onComplete);
}
