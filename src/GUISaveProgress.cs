/*
 * Drives a cloud-save button that stays greyed out unless the game state changed since the last
 * save and no save is running. Scene and data events mark the state as changed or saved. Pressing
 * the button starts an asynchronous save, and a pending flag keeps the button grey until that save
 * completes.
 */
using UnityEngine;

public class GUISaveProgress : MonoBehaviour
{
    bool _gameStateChanged;
    bool _progressSavePended;

    /// <summary>
    /// The setter acts only on a real change; while a save is pending, marking a change leaves the
    /// button grey and the save callback enables it instead.
    /// </summary>
    bool gameStateChanged
    {
        get { return _gameStateChanged; }
        set 
        {
            if (value != _gameStateChanged)
            {
                if (value)
                {
                    _gameStateChanged = true;
                    if (!_progressSavePended)
                        EnableButton(true);
                }
                else
                {
                    _gameStateChanged = false;
                    EnableButton(false);
                }
            }
        }
    }

    void Awake()
    {
        EnableButton(false);

        GetComponent<SpriteButton>().onRelease += GUISaveProgress_onRelease;
    }

    void Start()
    {
        // Retries every 0.1 s until SceneControl and DataCore both exist, subscribes once, then
        // returns false to end the wait.
        Timer.WaitWhile(this, () => 
        {
            if (SceneControl.Instance == null || !DataCore.isDataCoreCreated())
                return true;

            SceneControl.Instance.CloudSaveTriggered += Instance_CloudSaveTriggered;
            SceneControl.Instance.CloudSaved += Instance_CloudSaved;

            DataCore.Instance.MoneyChanged += Instance_MoneyChanged;

            return false;
        }, 0.1f);
    }

    void OnDestroy()
    {
        if (SceneControl.Instance != null)
        {
            SceneControl.Instance.CloudSaveTriggered -= Instance_CloudSaveTriggered;
            SceneControl.Instance.CloudSaved -= Instance_CloudSaved;
        }

        if (DataCore.isDataCoreCreated())
        {
            DataCore.Instance.MoneyChanged -= Instance_MoneyChanged;
        }
    }

    void GUISaveProgress_onRelease()
    {
        if (_progressSavePended || !_gameStateChanged)
            return;

        // Clearing the flag before saving means a change arriving during the save sets it again,
        // so the callback re-enables the button.
        gameStateChanged = false;

        _progressSavePended = true;
        Analytics.ProcessStep("GUISaveProgress", "Pressed", null);

        SceneControl.Instance.SaveCloudAsync(() => 
        {
            _progressSavePended = false;
            EnableButton(gameStateChanged);
        });
    }

    void Instance_CloudSaveTriggered(CloudSaveTriggers.Types obj)
    {
        gameStateChanged = true;
    }

    void Instance_MoneyChanged(MoneyType obj)
    {
        gameStateChanged = true;
    }

    void Instance_CloudSaved()
    {
        gameStateChanged = false;
    }

    void EnableButton(bool on)
    {
        // Disabled means every child sprite is drawn in black and white.
        GetComponentsInChildren<tk2dBaseSprite>().ForEach(s => s.blackAndWhite = !on);
    }
}
