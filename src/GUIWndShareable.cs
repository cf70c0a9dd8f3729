/*
 * Base class for windows that offer sharing to social networks. It holds the provider post toggles
 * and applies a callback, a state refresh or a reward type to each non-null toggle. Static helpers
 * pick button text from whether any posting provider is both available and enabled, and choose the
 * icon for a provider. Both close buttons go through ForceClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class GUIWndShareable : GUIWindow
{
    public SocialProviderPostAvailableToggle[] socialToggles;

    /// <summary>
    /// Keys are provider ids; a provider whose id is missing here gets no button icon.
    /// </summary>
    static Dictionary<string, string> _providerButtonIcons = new Dictionary<string, string>()
    {
        {"fb",    "FB_button_end"},
        {"vk",    "VK_button_end"},
        {"ok",    "OK_button_end"},
        {"spil",  "Spil_button_end"},
        {"kakao", "Kakao_button_end"},
    };

    /// <summary>
    /// A null reward throws. The text gets the bare amount, and the rubies or coins marker is shown
    /// to match the currency.
    /// </summary>
    protected void SetupSocialReward(Price reward, tk2dTextMesh text, GameObject rubies, GameObject coins)
    {
        if (reward == null)
            throw new ArgumentNullException("reward");
        if (text != null)
            Utilities.setText(text, reward.GetAmount().ToString());
        if (rubies != null)
            rubies.SetActive(reward.IsRubies());
        if (coins != null)
            coins.SetActive(reward.IsCoins());
    }

    protected void SetSocialButtonsCallback(Action<bool> onToggle)
    {
        // socialToggles itself must be set; only its entries may be null.
        for (int i = 0; i < socialToggles.Length; ++i)
        {
            if (socialToggles[i] != null)
                socialToggles[i].onToggle = onToggle;
        }
    }

    protected void SetSocialButtons()
    {
        for (int i = 0; i < socialToggles.Length; ++i)
        {
            if (socialToggles[i] != null)
                socialToggles[i].SetState();
        }
    }

    protected void SetPostRewards(SocialRewardType type)
    {
        for (int i = 0; i < socialToggles.Length; ++i)
        {
            if (socialToggles[i] != null)
                socialToggles[i].SetReward(type);
        }
    }

    public virtual void OnOkButtonPressed()
    {
        ForceClose();
    }

    public void OnCloseButtonPressed()
    {
        ForceClose();
    }

    protected void ForceClose()
    {
        // closingProhibited is cleared first so CloseSelf runs even on a window that had forbidden
        // closing.
        closingProhibited = false;
        CloseSelf();
    }
    
    protected void TurnWebglShareOnOff(bool enable)
    {
    }

    public static void SetupTakeAndShareText(LocalizeTextField textField)
    {
        if (textField != null)
        {
            // Any one posting provider that is available and enabled is enough to show the
            // take-and-share wording.
            if (Core.SocialManager.GetProviders(SocialCaps.Posting).Any(p => p.IsAvailable && p.IsEnabled))
                textField.updateText("WOFPrize_TakeAndShare");
            else
                textField.updateText("WOFPrize_Take");
        }
    }

    public static void SetupCloseOrShareText(LocalizeTextField textField)
    {
        if (textField != null)
        {
            if (Core.SocialManager.GetProviders(SocialCaps.Posting).Any(p => p.IsAvailable && p.IsEnabled))
            {
                // Both textName and the shown text are set to the same key.
                textField.textName = "Share";
                textField.updateText("Share");
            }
            else
            {
                textField.textName = "Close";
                textField.updateText("Close");
            }
        }
    }

    public static bool SetupSocialButtonIcon(tk2dBaseSprite icon, string providerId = null)
    {
        if (icon != null)
        {
            // The icon stays hidden whenever this returns false.
            icon.gameObject.SetActive(false);
            // Provider choice order: the given id, else the first logged-in provider with friends
            // support, else GetProviderToConnect. False is returned when none is found.
            var provider = !string.IsNullOrEmpty(providerId) ? Core.SocialManager.GetProvider(providerId) : null;
            if (provider == null)
            {
                if (Core.SocialManager.IsAnyProviderLogined(SocialCaps.Friends))
                    provider = Core.SocialManager.GetProviders(SocialCaps.Friends).First(p => p.IsLogined);
                else
                    provider = Core.SocialManager.GetProviderToConnect();
                if (provider == null)
                    return false;
            }
            string iconName;
            if (_providerButtonIcons.TryGetValue(provider.providerId, out iconName))
            {
                // Phones use a separate sprite; for example "fb" on a phone becomes
                // "FB_button_end_phone".
                if (Utilities.isDevicePhone())
                {
                    iconName = iconName + "_phone";
                }
                icon.gameObject.SetActive(true);
                icon.SetSprite(iconName);
                return true;
            }
        }
        return false;
    }
}
