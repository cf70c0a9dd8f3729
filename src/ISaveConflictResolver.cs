/*
 * Resolves a conflict between their save and mine, passing the chosen ISaveInfo and a bool to
 * onChoose. The three texts default to null.
 */
using System;

public interface ISaveConflictResolver
{
	void Resolve(
		ISaveInfo theirs, ISaveInfo mine, 
		Action<ISaveInfo, bool> onChoose,
        string description = null,
        string cloudDescription = null,
        string userName = null);
}
