/*
 * On Awake, hands the subclass's game-rules type to Core.OnSceneCreated.
 */
using UnityEngine;

public abstract class SceneListener : MonoBehaviour
{
    void Awake()
    {
        Core.OnSceneCreated(this.GetGameRulesType());
    }

    protected abstract System.Type GetGameRulesType();
}
