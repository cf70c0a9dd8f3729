/*
 * Abstract ScriptableObject whose subclasses supply setup, two coroutine initializers, and a
 * gameplay-started callback.
 */
using UnityEngine;

public abstract class GameRules : ScriptableObject
{
   public abstract void SetupFramework();
   public abstract System.Collections.IEnumerator InitializeFramework();
   public abstract System.Collections.IEnumerator InitializeGameplay();
   public abstract void OnGameplayStarted();
}
