/*
 * Puts a laboratory bay's visual states under its state root. SetFXPack keeps the given effects
 * container and installs its six effects under statesRoot. SetUpStates clones a set of state
 * prefabs instead. A null container is ignored and leaves any earlier one in place.
 */
using UnityEngine;

public class GUILabaratoryCargoBay : MonoBehaviour 
{
    public int id;

    private GameObject localOpenFX;
    private GameObject localInProgress;
    private GameObject localReadyToLoad;
    private GameObject localPrizeReady;
    private GameObject localReadyToUnlock;
    private GameObject localFireworks;
    public GameObject statesRoot;
    SecretLabFXContainer fxContainer;

    private const float FIREWORKS_DURATION = 3f;

    /// <summary>
    /// A null argument does nothing. Otherwise the same container installs each of its own effect
    /// instances under statesRoot.
    /// </summary>
    public void SetFXPack(SecretLabFXContainer fx)
    {
        if(fx != null)
        {
            fxContainer = fx;
            fxContainer.InstallFX(fx.fxOpenSectorInstance, statesRoot);
            fxContainer.InstallFX(fx.fxInProgressInstance, statesRoot);
            fxContainer.InstallFX(fx.fxReadyToLoad, statesRoot);
            fxContainer.InstallFX(fx.fxPrizeReady, statesRoot);
            fxContainer.InstallFX(fx.fxReadyToUnlock, statesRoot);
            fxContainer.InstallFX(fx.fxFireworks, statesRoot);
        }
    }

    /// <summary>
    /// Each clone keeps its prefab's name, since Instantiate would add a clone suffix. It is then
    /// snapped to its parent's origin, because assigning transform.parent keeps the world position.
    /// </summary>
    public void SetUpStates(GameObject[] gos)
    {
        foreach (GameObject statePrefab in gos)
        {
            GameObject go = Instantiate(statePrefab);
            go.name = statePrefab.name;
            // "OpenFX" goes under the bay itself. Every other state goes under statesRoot, or is
            // destroyed when there is no root.
            if (statePrefab.name == "OpenFX")
            {
                go.transform.parent = transform;
            }
            else if (statesRoot != null)
            {
                go.transform.parent = statesRoot.transform;
            }
            else Destroy(go);           
            go.transform.localPosition = Vector3.zero;
        }
    }


}
