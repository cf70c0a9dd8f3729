/*
 * Menu item whose lock state greys the listed sprites, shows a lock overlay and gates a particle
 * effect.
 */
using UnityEngine;

public class MainUIItem : MonoBehaviour 
{
    public GameObject lockObject;
    public tk2dBaseSprite[] grayOnLockSprites;

    public ParticlesEffect effect;

    private bool _locked;
    private bool _effectOn;

	void Awake () 
    {
        // Runs the setter so the overlay and the grey sprites start cleared.
        locked = false;
	}

    public bool locked
    {
        get { return _locked;}
        set
        {
            _locked = value;
            foreach (var sprite in grayOnLockSprites)
                sprite.blackAndWhite = value;
            lockObject.SetActive(value);

            UpdateEffect();
        }
    }

    public bool effectOn
    {
        get { return _effectOn; }
        set
        {
            _effectOn = value;
            UpdateEffect();
        }
    }

    void UpdateEffect()
    {
        // While locked, the effect is left as it is; setting locked back to false reapplies
        // effectOn.
        if (locked || effect == null)
            return;

        if (effectOn)
            effect.PlayEffect();
        else
            effect.FinishEffect(false);
    }
}
