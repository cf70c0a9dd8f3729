/*
 * A two-state button built on SpriteButton. Awake points the inherited target and selector at this
 * object's SwitchState and keeps the configured ones aside. Each switch flips state, which shows
 * stateOn or stateOff, raises StateChanged and StateSwitched, and forwards the new state to the
 * saved target.
 */
using UnityEngine;

public class CheckBoxSpriteButton : SpriteButton
{
    //---------------------------------------------------
    public GameObject stateOn;
    public GameObject stateOff;
    public delegate void StateChangedHandler(CheckBoxSpriteButton sender);
    public event StateChangedHandler StateChanged;
    public event StateChangedHandler StateSwitched;
    
    //---------------------------------------------------
    private bool _state;
    private GameObject checkBoxTarget;
    private string checkBoxSelector;
    
    //---------------------------------------------------
    public bool state
    {
        get
        {
            return _state;
        }
        
        set
        {
            // StateChanged fires only on a real change, but UpdateState runs on every assignment,
            // so setting the same value still resyncs the visuals.
            if (value != _state)
            {
                _state = value;
                
                if (StateChanged != null)
                {
                    StateChanged(this);
                }
            }
            
            UpdateState();
        }
    }
    
    //---------------------------------------------------
    void Awake()
    {
        // The inspector-set target and selector are saved before being replaced, so SwitchState
        // can still forward the state to the configured receiver.
        checkBoxTarget = target;
        checkBoxSelector = selector;
        target = this.gameObject;
        selector = "SwitchState";
    }
    
    //---------------------------------------------------
    private void UpdateState()
    {
        if (stateOn != null)
        {
            stateOn.SetActive(state);
        }
        
        if (stateOff != null)
        {
            stateOff.SetActive(!state);
        }
    }

    //---------------------------------------------------
    public void SwitchState()
    {
        state = !state;
        
        // StateSwitched fires on every switch, after StateChanged.
        if (StateSwitched != null)
        {
            StateSwitched(this);
        }
        
        // Forwarding is skipped when no selector was configured or it names SwitchState itself.
        // The bool state is the message argument, and a missing receiver is not an error.
        if (!string.IsNullOrEmpty(checkBoxSelector) && checkBoxSelector != "SwitchState")
            checkBoxTarget.SendMessage(checkBoxSelector, state, SendMessageOptions.DontRequireReceiver);
    }
}
