/*
 * Shows a present at a given position with a resource icon and an optional count label, then plays
 * its opening animation. StartFlyEffect passes the resource on to ResourceFlyEffect, starting from
 * the icon's position converted out of GUI space, with the same type, count and name. Without an
 * animation the flight starts at once and the present finishes immediately.
 */
using UnityEngine;

public class SocialPresent : EffectsManager.BaseEffect
{
    public GameObject countStrip;
    public tk2dTextMesh lblCount;
    public tk2dSprite icon;

    private Animation openBoxAnim;

    private ResourceFlyEffect.ResourceType resType;

    private string resName = string.Empty;

    private int count;

    protected override void Awake()
    {
        base.Awake();
        openBoxAnim = GetComponent<Animation>();
    }

    public override EffectsManager.EffectTypes type
    {
        get { return EffectsManager.EffectTypes.SocialPresent; }
    }

    public static void StartPresentEffect(Vector2 initPos, ResourceFlyEffect.ResourceType resType, string resName = "", int count = 1)
    {

        SocialPresent effect = EffectsManager.instance.StartEffect(EffectsManager.EffectTypes.SocialPresent) as SocialPresent;
        if (effect != null)
        {
            effect.resType = resType;
            effect.resName = resName;
            effect.count = count;
            effect.transform.position = new Vector3(initPos.x, initPos.y, -8f);
            // Only coin, ruby and product change the icon sprite; other types keep whatever sprite
            // the icon already shows.
            switch (resType)
            {
                case ResourceFlyEffect.ResourceType.coin:
                    Render.SwitchSprite(effect.icon, "coin");
                    break;
                case ResourceFlyEffect.ResourceType.rubie:
                    Render.SwitchSprite(effect.icon, "ruby");
                    break;
                case ResourceFlyEffect.ResourceType.product:
                    Render.SwitchSprite(effect.icon, resName);
                    break;
            }
            // The count strip appears only for counts above one, though the label text is always
            // updated.
            effect.countStrip.SetActive(count > 1);
            effect.lblCount.setText(count.ToString());
            effect.Play();
        }
    }

    protected override void Play()
    {
        base.Play();
        if (openBoxAnim != null)
        {
            openBoxAnim.Stop();
            openBoxAnim.Play();
        }
        else
        {
            StartFlyEffect();
            Finish();
        }
    }


    public void StartFlyEffect()
    {
        // The count becomes the amount for ResourceFlyEffect.StartEffect, so its flyer thresholds
        // apply, and the gem case reads it as a gem class.
        ResourceFlyEffect.StartEffect(icon.transform.position.GuiToWorld(), resType, count, resName);
    }
}
