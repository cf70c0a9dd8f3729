/*
 * Builds the level-up window: it parses the reached level, shows the coin and ruby rewards for it,
 * and fills a horizontal scroll with cards for the technologies, territories and buildings tied to
 * that level. Each card is created by a coroutine that is delayed according to its slot index, and
 * its x position is computed from the measured card width and that same index. The social posting
 * buttons are set up in Start and again after each successful toggle. On Close the rewards stored
 * during setup are granted, trackers and analytics are notified, game state is saved and follow-up
 * windows are queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIWindowNewLevel : GUIWndShareable
{
    public GameObject cardInstance;
    public GameObject cardTechInstance;
    public GameObject cardSizeQualifier;

    public Scroll scroll;

    public tk2dTextMesh lbl_levelValue;
    public LocalizeTextField lbl_levelDescription;

    public LocalizeTextField lbl_labelOnOkButton;

    public tk2dTextMesh lbl_coinsReward;
    public tk2dTextMesh lbl_rubiesReward;

    [HideInInspector]
    public int level;
    public tk2dBaseSprite socialButtonIcon;
    public GameObject shareRewardGroup;
    public GameObject shareRewardCoin;
    public GameObject shareRewardRuby;
    public tk2dTextMesh shareRewardValue;
    public GameObject WebGlButtonOK;
    public GameObject WebGlButtonTakeAndShare;

    public tk2dSprite stoneIcon;
    public GUIAnchorLayout stoneLayout;

    public LocalizeTextField txtTakeButton;

    const float cellsSpacing = 1.04f;

    enum CardType { Technology, Territory, Building };

    float cardWidth;

    int coinsRewardValue;
    int rubiesRewardValue;

    private void SetData(string lvl)
    {
        // Int32.Parse throws on non-numeric text, so the level string must be a plain integer.
        level = Int32.Parse(lvl);

        // Reaching level 3 reads element 1 of each reward list. The Count check stops reads past
        // the end of the list, and a missing or zero reward hides the label's parent group instead
        // of showing 0.
        var levelIndex = level - 2; // Index on first level does not correspond to any reward values

        if (DataCore.Instance.levelsCoinsRewards.Count > levelIndex && DataCore.Instance.levelsCoinsRewards[levelIndex] > 0)
        {
            // Kept in a field so UserLevelUp can grant it on close. When the reward is hidden, the
            // field is left unchanged.
            coinsRewardValue = DataCore.Instance.levelsCoinsRewards[levelIndex];
            Utilities.setText(lbl_coinsReward, DataCore.Instance.levelsCoinsRewards[levelIndex] + "");
        }
        else
        {
            lbl_coinsReward.transform.parent.gameObject.SetActive(false);
        }
        if (DataCore.Instance.levelsRubiesRewards.Count > levelIndex && DataCore.Instance.levelsRubiesRewards[levelIndex] > 0)
        {
            rubiesRewardValue = DataCore.Instance.levelsRubiesRewards[levelIndex];
            Utilities.setText(lbl_rubiesReward, DataCore.Instance.levelsRubiesRewards[levelIndex] + "");
        }
        else
        {
            lbl_rubiesReward.transform.parent.gameObject.SetActive(false);
        }
        Utilities.setText(lbl_levelValue, level + "");

        if (!Utilities.isDevicePhone())
        {
            lbl_levelDescription.updateText(Localize.Text("Congratulations! You have reached level", null) + " " + level);
        }

        // World-space width of the sample card. It drives both the card positions in MakeCard and
        // the scroll page size below.
        cardWidth = cardSizeQualifier.GetComponent<Renderer>().bounds.size.x;
        int cardPos = 0;

        var technologies = DataCore.Instance.technologies.Values.ToList();
        // Drops technologies whose product data's holiday name is rejected by
        // HolidayEvent.FilterByName.
        technologies.RemoveAll(tec =>
        {
          return !HolidayEvent.FilterByName(DataCore.Instance.GetTechnologyProductData(tec.data.name).HolidayName);
        });

        // cardPos is shared by every series in the order technologies, territories, then the
        // building lists. Each card therefore gets the next slot and a slightly later appearance
        // time.
        foreach (var tec in technologies)
        {
            if (tec.data.level == level)
            {
                StartCoroutine(MakeCardRoutine(cardTechInstance, cardPos, CardType.Technology, tec.data));
                cardPos++;
            }
        }

        foreach (var territory in DataCore.Instance.territories)
        {
            if (territory.Value.level == level)
            {
                // Territory cards carry no data, because setTerritory shows fixed text.
                StartCoroutine(MakeCardRoutine(cardInstance, cardPos, CardType.Territory, null));
                cardPos++;
            }
        }

        var allBuildings = DataCore.Instance.orderedBuildData;

        // buildings that were available before and become upgradable on this level.
        var bData = allBuildings.Where(x => x.MinLevel < level && x.UpgradesLvl != null && x.BuildType != BuildingTypeEnum.CAR && x.IsStoreVisible() && x.UpgradesLvl.Contains(level)).ToList();
        MakeCardSerie(bData, ref cardPos);

        // production buildings that were unlocked at this level
        var dataToUnlock = allBuildings.Where(x => x.BuildType == BuildingTypeEnum.PRODUCTION && x.MinLevel == level && x.IsStoreVisible()).ToList();
        MakeCardSerie(dataToUnlock, ref cardPos);

        // production buildings that got more max count on this level
        var dataMaxCounting = allBuildings.Where(x => x.BuildType == BuildingTypeEnum.PRODUCTION && x.MaxCountLevels.Contains(level) && x.MaxCountLevels[0] != level && x.IsStoreVisible()).ToList();
        MakeCardSerie(dataMaxCounting, ref cardPos);

        // all residential buildings that were unlocked at this level
        var residences = allBuildings.Where(x => x.MinLevel == level && x.BuildType == BuildingTypeEnum.RESIDENCE && x.IsStoreVisible()).ToList();
        MakeCardSerie(residences, ref cardPos);

        // all business buildings that were unlocked at this level
        var businesses = allBuildings.Where(x => x.MinLevel == level && x.BuildType == BuildingTypeEnum.BUSINESS && x.IsStoreVisible()).ToList();
        MakeCardSerie(businesses, ref cardPos);

        // all decor buildings that were unlocked at this level
        var decors = allBuildings.Where(x => x.MinLevel == level && x.BuildType == BuildingTypeEnum.DECOR && x.IsStoreVisible()).ToList();
        MakeCardSerie(decors, ref cardPos);

        // The template is hidden only after the coroutines are started, and the clones are made
        // later. Clones of the now inactive template start inactive, which is why each item setter
        // activates its own object.
        cardInstance.SetActive(false);

        // There is one scroll page per card, with a minimum of one page when the level unlocks
        // nothing.
        scroll.pagesCount = cardPos;

        if (scroll.pagesCount == 0)
        {
            scroll.pagesCount = 1;
        }

        // Divides by the same factor that MakeCard multiplies scroll.width by, so a page equals
        // one card step. For example, a card width of 0.5 gives 0.5 * 1.04 / 0.003125 = 166.4.
        scroll.pageSize = cardWidth * cellsSpacing / 0.003125f;
        scroll.Commit();

        OnMouseWheel += (wheel) =>
        {
            // A positive wheel value scrolls by -1. Zero or negative values scroll by +1.
            scroll.EmulateDragScrollDelta(wheel > 0 ? -1 : 1);
        };

        InitSocialButtons();

        Render.Instance.UpdateLblXP();

        // The gem icon and its spacers are shown only when gems are enabled and this is the level
        // at which gems become available.
        if (!DataCore.Instance.gemsOFF && DataCore.Instance.gemsAvailLevel == level)
        {
            Render.SwitchSprite(stoneIcon, "gem_" + DataCore.Instance.gemStonePropertyTutor);
            stoneLayout.InitLayout();
            stoneLayout.SwitchSpacers(true, true);
        }

        SetupSocialButtonIcon(socialButtonIcon);
    }

    /// <summary>
    /// Waits pos/40 seconds, so the card in slot 4 appears after 0.1 s. The parameter is cast
    /// according to type. Technology cards use cardTechInstance and the other types use
    /// cardInstance.
    /// </summary>
    System.Collections.IEnumerator MakeCardRoutine(GameObject instance, int pos, CardType type, object parameter)
    {
        yield return new WaitForSeconds(pos / 40f); // sleep time between cards appearance
        switch (type)
        {
            case CardType.Technology:
                TechnologyData d = parameter as TechnologyData;
                MakeCard(cardTechInstance, pos).setCard(d.localizedName, d.image);
                break;
            case CardType.Territory:
                MakeCard(cardInstance, pos).setTerritory();
                break;
            case CardType.Building:
                BuildingData bData = parameter as BuildingData;
                MakeCard(cardInstance, pos).setBuild(bData);
                break;
        }
    }
    /// <summary>
    /// Clones are parented beside the template. For a card width of 0.5 and a scroll width of 800,
    /// slot 0 sits at 0 - 1.25 + 0.25 + 0.01 = -0.99 and slot 1 at -0.47, so cards are 0.52 apart
    /// and the first is inset by half the gap.
    /// </summary>
    GUIWindowNewLevelItem MakeCard(GameObject instance, int pos)
    {
        GameObject go = Instantiate(instance);
        go.transform.parent = cardInstance.transform.parent;
        go.transform.localPosition = new Vector3(pos * cardWidth * cellsSpacing - scroll.width * 0.003125f / 2 + cardWidth / 2 + (cellsSpacing - 1f) * cardWidth / 2, 0, 0);
        return go.GetComponent<GUIWindowNewLevelItem>();
    }

    /// <summary>
    /// pos is advanced by reference so that the next series continues after this one's last slot.
    /// </summary>
    void MakeCardSerie(List<BuildingData> list, ref int pos)
    {
        foreach (var bData in list)
        {
            StartCoroutine(MakeCardRoutine(cardInstance, pos++, CardType.Building, bData));
        }
    }

    protected override void Start()
    {
        base.Start();

        // The toggle callback is registered before the buttons are first initialised, so a later
        // successful toggle rebuilds them.
        SetSocialButtonsCallback(OnToggle);
        InitSocialButtons();
        AudioManager.PlaySound(AudioManager.SoundID.NEW_LEVEL);
    }

    void InitSocialButtons()
    {
        SetPostRewards(SocialRewardType.LevelupPost);

        // The close button label depends on whether any posting-capable provider is currently
        // available.
        bool hasAvailableProvider = Core.SocialManager.GetProviders(SocialCaps.Posting).Any(p => p.IsAvailable);
        string textOnOkButton = hasAvailableProvider
          ? "WndNewLevel_btnClose_Text_OK"
          : "WndNewLevel_btnClose_Text_CLOSE";
        lbl_labelOnOkButton.GetComponent<LocalizeTextField>().updateText(textOnOkButton);

        // Above level 2 the share buttons and take-and-share text are set up. At level 2 or lower
        // every social toggle is hidden and the button shows the plain take label.
        if (level > 2)
        {
            SetSocialButtons();
            SetupTakeAndShareText(txtTakeButton);
        }
        else
        {
            for (int i = 0;i < socialToggles.Length; ++i)
            {
                if (socialToggles[i] != null)
                {
                    socialToggles[i].gameObject.SetActive(false);
                }
            }
            if (this.txtTakeButton != null)
            {
                this.txtTakeButton.updateText("WOFPrize_Take");
            }
        }

        // Realigns the object groups after the visibility changes above.
        alignObjectGroups();
    }

    void OnToggle(bool success)
    {
        // A failed toggle leaves the buttons as they are.
        if (!success)
        {
            return;
        }
        InitSocialButtons();
    }

    void addCard(string name, string image, int cardPos)
    {
        // A null name is replaced because setCard calls ToUpper on it.
        if (name == null)
        {
            name = " ";
        }
        GameObject go = Instantiate(cardInstance);
        go.transform.parent = cardInstance.transform.parent;
        // Uses the same position formula as MakeCard.
        go.transform.localPosition = new Vector3(cardPos * cardWidth * cellsSpacing - scroll.width * 0.003125f / 2 + cardWidth / 2 + (cellsSpacing - 1f) * cardWidth / 2, 0, 0);
        GUIWindowNewLevelItem li = go.GetComponent<GUIWindowNewLevelItem>();
        li.setCard(name, image);
    }

    void OKCallback()
    {
        WindowsController.Instance.CloseActiveWindow();
    }

    void UserLevelUp()
    {
        // Level 2 reports tutorial completion and level 7 reports a player marker, in addition to
        // the normal level-up event.
        if (level == 2)
        {
            Tracker.TutorialComplete();
        }
        if (level == 7)
        {
            Tracker.PlayerReachMarker();
        }

        Tracker.LevelUp(level);

        Core.GameFlow.OnLevelUp();

        DataCore.Instance.ShownNewLevel();

        // Grants the rewards stored in SetData. SaveState runs afterwards, so the granted amounts
        // are included in the save.
        DataCore.AddCoins(coinsRewardValue);
        DataCore.AddRubies(rubiesRewardValue);

        SceneControl.Instance.SaveState();
        Analytics.UserLevelup();

        StoreKit.Instance.UpdateCardsData();
        SceneControl.Instance.mainUIController.CheckAndUpdateNewMarkers();

        if (DataCore.Instance.miniEvent.data != null)
        {
            // The mini event refresh is delayed by one second through a timer that is owned by
            // SceneControl.
            Timer.Delay(SceneControl.Instance, sec:1f, action:() => DataCore.Instance.miniEvent.RefreshData());
        }
    }

    public override void Close()
    {
        if (GUIWndNotificationConfirmation.needShow)
        {
            // The notification dialog is enqueued before the level-up processing and the daily
            // bonus check. The base close runs last.
            WindowsController.EnqueueWindow(Prefabs.wndGetNotificationDlg);
        }

        UserLevelUp();

        DailyBonusLoader.CheckAndShowDailyBonus();
        base.Close();
    }

    void OnApplicationPause(bool paused)
    {
    }
}
