/*
 * Cost label pinned to a garbage tile. Buy passes the tile's value to UseCoins negated and, if
 * that succeeds, destroys the tile with a sound, floating text and particles, then reports the
 * tile to analytics, promos and quests. If it fails, only the label is removed.
 */
using UnityEngine;

public class GUIWndGarbageCollect : MonoBehaviour
{
    public tk2dTextMesh lblCost;

    private int cost;
    private ITileSprite tile;

    public void SetData(ITileSprite t)
    {
        tile = t;
        cost = tile.BuildData.EarnSilverBuilding;
        Utilities.setText(lblCost, string.Empty + cost);
        // Parenting the label to the tile and placing it slightly in front keeps it on the tile.
        gameObject.transform.parent = tile.Transform;
        gameObject.transform.localPosition = new Vector3(0f, 0f, -0.1f);
    }

    public void Buy()
    {
        if (DataCore.UseCoins(-cost)) {
            // The tile name is captured before Destroy so that analytics can still report it.
            var name = tile.Name;
            AudioManager.PlaySound(AudioManager.SoundID.GARBAGE_DESTROY, 1f);
            TextFlowUp.startTextFlowUp(gameObject.transform.position, string.Empty + cost,
                TextFlowUp.FlowUpType.COINS);
            ParticlesEffect.StartEffect(tile.Transform.position, EffectsManager.EffectTypes.CollectGarbage);
            tile.Destroy();
            Analytics.GarbageCollect(name);
            DataCore.Instance.promos.decor.GarbageCollected(-cost);
            DataCore.questCore.DestroyGarbage();
        } else {
            Destroy(gameObject);
        }
    }
}
