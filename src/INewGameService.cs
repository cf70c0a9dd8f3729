/*
 * Starts a new game for a given provider id and calls back when it completes.
 */
using System;

public interface INewGameService
{
	void StartNewGame(string providerId, Action onComplete);
}
