/*
 * Quest wrapper that can be canceled. It reports the seconds left to regenerate, and that time can
 * be sped up with an optional callback that receives a bool.
 */
using System;

public interface ICancelableQuest
{
	IQuest quest { get; }

	bool Canceled { get; }
	float SecondsLeftToRegen { get; }

	void Cancel();
	void SpeedUpRegen(Action<bool> onResult = null);
}
