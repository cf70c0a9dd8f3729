/*
 * Shows a checkbox for posting to one social platform, plus an optional reward. Awake picks the
 * provider that matches the platform field. SetState hides the object when the provider is missing
 * or unavailable, or when a Kakao user has no KakaoStory account. Otherwise it checks the box when
 * the provider is logged in and enabled. Toggle asks the social relation service to flip the
 * enabled flag, then refreshes the checkbox and fires onToggle.
 */
using System;
using UnityEngine;

public class SocialProviderPostAvailableToggle : MonoBehaviour
{
    public enum SocialPlatform
    {
        vk,
        fb,
        kakao,
    }

    public CheckBoxSpriteButton checkBox;
    public SocialPlatform platform;

    public GameObject rewardGroup;
    public GameObject rewardCoin;
    public GameObject rewardRuby;
    public tk2dTextMesh rewardValue;

    private SocialProvider provider;
    public Action<bool> onToggle;

    void Awake()
    {
        switch (this.platform)
        {
        case SocialPlatform.fb: this.provider = Core.SocialManager.GetProvider<FacebookProvider>(); break;
        case SocialPlatform.vk: this.provider = Core.SocialManager.GetProvider<VkontakteProvider>(); break;
        case SocialPlatform.kakao: this.provider = Core.SocialManager.GetProvider<KakaoProvider>(); break;
        }
    }

    public void SetState()
    {
        // SetState can run before Awake or after a lookup that found nothing, so the provider is
        // looked up again here.
        if (this.provider == null)
            this.Awake();

        var kakaoProvider = this.provider as KakaoProvider;
        if (kakaoProvider != null && kakaoProvider.IsKakaoStoryUser == false)
        {
            this.gameObject.SetActive(false);
            return;
        }

        if (this.provider == null || this.provider.IsAvailable == false)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);
        this.checkBox.state = this.provider.IsLogined && this.provider.IsEnabled;
    }

    private void Toggle()
    {
        if (this.provider == null)
            return;

        // Requests the opposite of the current IsEnabled value. The callback redraws the checkbox
        // from the provider's state whether or not the request succeeded.
        Core.SocialRelationService.Toggle(this.provider, !this.provider.IsEnabled, (bool success) =>
        {
            this.SetState();
            ActionExtension.Fire(onToggle, success);
        });
    }

    public void SetReward(SocialRewardType type)
    {
        if (this.provider == null || this.provider.IsAvailable == false)
            return;

        // if provider has already logined before - no need reward for login anymore
        var reward = DataCore.Instance.GetRewardForSocialPost(this.provider.IsLoginedBefore ? type : SocialRewardType.Login);

        // The group is shown only for a reward with a positive amount. The steps below also stop
        // when the group reference is missing.
        if (this.rewardGroup)
            this.rewardGroup.SetActive(reward != null && reward.amount > 0);

        if (rewardGroup == null || reward == null || reward.amount == 0)
            return;

        if (this.rewardValue)
            Utilities.setText(this.rewardValue, reward.GetAmount().ToString());

        if (this.rewardCoin)
            this.rewardCoin.SetActive(reward.moneyType == MoneyType.COINS);

        if (this.rewardRuby)
            this.rewardRuby.SetActive(reward.moneyType == MoneyType.RUBIES);

        // Showing icons and changing the amount text alter the group's layout, so the child
        // aligners are forced to run again.
        foreach (var align in this.rewardGroup.GetComponentsInChildren<AlignObjects>())
            align.ForceAlign();
    }

    /// <summary>
    /// Unlike the checkbox state in SetState, this also requires the provider to be available.
    /// </summary>
    public bool isEnabled
    {
        get { return this.provider != null && this.provider.IsAvailable && this.provider.IsLogined && this.provider.IsEnabled; }
    }
}
