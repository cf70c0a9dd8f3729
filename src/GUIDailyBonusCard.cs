/*
 * Renders one day card of the daily bonus window. SetData sets icons, key slots, labels, check
 * mark, selection and graying from a DailyBonusDay and the reference days. With no active bonus,
 * the next day's card runs a countdown in Update that reveals the claim button and invalidates the
 * profile when time is up. GetBonus starts a mini loading animation on the claim button and
 * ConfirmBonus stops it, so ConfirmBonus must follow GetBonus.
 */
using System;
using UnityEngine;

public class GUIDailyBonusCard : MonoBehaviour
{
    public tk2dTextMesh lblCaption; // "Day X" (заменено на номер дня)
    public GameObject iconRuby;
    public GameObject iconCoin;
    public GameObject[] iconKeys;
    public GameObject keySpot;

    public GameObject buttonGetBonus;

    public tk2dBaseSprite cardBg;

    public tk2dTextMesh lblCount;

    public GameObject checkMark;

    public GameObject selectionMark;

    public AlignObjects prizeCountAligner;

    public GameObject[] coinsIconsBig;

    public GameObject[] coinsIconsShadows;

    public tk2dTextMesh lblTimer;

    public GameObject goTimer;

    public AnimationClip dayOutClip;

    public AnimationClip dayInClip;

    public Animation cardShowHideAnimation;

    public GameObject plusSign;

    private DailyBonusDay currentDBDay;

    /// <summary>
    /// Countdown target, read only while timerActive is set.
    /// </summary>
    private DateTime NextDBTime = DateTime.Now;
    private bool timerActive = false;

    private MiniLoadingAnimation miniloading;
    
    /// <summary>
    /// Optional parts start hidden, so SetData only has to enable what applies.
    /// </summary>
    void Awake()
    {
        iconRuby.SetActive(false);
        iconCoin.SetActive(false);
        keySpot.SetActive(false);
        goTimer.SetActive(false);
        buttonGetBonus.SetActive(false);
        checkMark.SetActive(false);
		selectionMark.SetActive( false );
    }

    public void SetData(DailyBonusDay bonusDay, Color color, int currentDay, int nextDay, bool noActiveBonus = false)
    {
        int _currentDay = noActiveBonus ? nextDay : currentDay; // if it's first login then all previous cards will be grayed
        
        currentDBDay = bonusDay;
        iconRuby.SetActive(bonusDay.bonusRubies > 0 ? true : false);
        iconCoin.SetActive(bonusDay.bonusMoney > 0 ? true : false);
        keySpot.SetActive(bonusDay.bonusKey > 0 ? true : false);

        // Days at or before the reference day hide their big coin icon and key icon. With
        // currentDay 3, a day-2 card keeps only its coin shadow.
        bool isKeyClosed = noActiveBonus ? bonusDay.day <= nextDay : bonusDay.day <= currentDay;

        if (bonusDay.bonusMoney > 0)
        {
            // GetCoinsSpriteIndex picks the coin sprite slot for the amount. The shadow in that
            // slot is shown in every case.
            coinsIconsBig[GUIWndDailyBonus.GetCoinsSpriteIndex(bonusDay.bonusMoney)].SetActive(!isKeyClosed);
            coinsIconsShadows[GUIWndDailyBonus.GetCoinsSpriteIndex(bonusDay.bonusMoney)].SetActive(true);
        }
        
        for (var i = 0; i < iconKeys.Length; i++ )
        {           
            // Only the key icon at index boxLocks - 1 is shown, so boxLocks 3 lights iconKeys[2].
            iconKeys[i].SetActive((i == bonusDay.boxLocks - 1 && bonusDay.bonusKey > 0 && !isKeyClosed));
        }// количество ключей зависит от дня обозначения на карте (3-й день, значит будет 3 ключа закрытых)

        // nextDay is compared with the 1-based day minus one, so nextDay 3 matches the day-4 card.
        // Only that card runs the countdown, and only when no bonus is active.
        if (currentDBDay.day - 1 == nextDay)
        {
            goTimer.SetActive(noActiveBonus);
            NextDBTime = DailyBonusLoader.GetTimeToNextBonus() ?? DateTime.Now;
            timerActive = noActiveBonus;
        }
        
        Utilities.setText( lblCaption, bonusDay.displayedDay>0 ? Localize.Text( "DAY" ) + " " + bonusDay.displayedDay : string.Empty );
        Utilities.setText( lblCount, bonusDay.bonusMoney > 0 ? bonusDay.bonusMoney.ToString() : bonusDay.bonusRubies.ToString() );
		lblCount.gameObject.SetActive( bonusDay.bonusMoney > 0 || bonusDay.bonusRubies > 0 );
        plusSign.gameObject.SetActive(bonusDay.bonusMoney > 0 || bonusDay.bonusRubies > 0);

        // The claim button appears only on the selected day while a bonus is pending. Otherwise
        // Update may turn it on when the countdown ends.
        buttonGetBonus.SetActive( bonusDay.selected && noActiveBonus == false);

        checkMark.SetActive( bonusDay.day <= _currentDay ); // если день пройден, отметим его галочкой
        cardBg.color = color;

        Render.MakeGray(gameObject, bonusDay.day <= _currentDay); // серим иконки
        if(bonusDay.day <= _currentDay) // затухаем карточку
            new SpriteFadeInOut.AlphaSetter(gameObject).SetAlpha(0.3f);

        selectionMark.SetActive( bonusDay.selected && ! noActiveBonus ); // выделяем день, если можно его получить
		prizeCountAligner.ForceAlign();
    }

    void Update()
    {
        if (timerActive)
        {
            // Remaining time is truncated to whole seconds on every frame.
            Utilities.setText(lblTimer, Utilities.timeFromInt((int)(NextDBTime - DateTime.Now).TotalSeconds));

            if (NextDBTime <= DateTime.Now)
            {
                buttonGetBonus.SetActive(true);
                goTimer.SetActive(false);
                timerActive = false;
                
				UserProfile.Invalidate();
            }
        }
    }

    public void HideDay(float t)
    {
        // Sets the clip's start time to t before playing, so a t above zero begins partway through
        // the animation.
        cardShowHideAnimation[dayOutClip.name].time = t;
        cardShowHideAnimation.Play(dayOutClip.name);
    }

    public void ShowDay(float t)
    {
        cardShowHideAnimation[dayInClip.name].time = t;
        cardShowHideAnimation.Play(dayInClip.name);
    }

    public void GetBonus()
    {
        foreach (var icon in coinsIconsBig)
        {
            icon.SetActive(false);
        }
        
        Render.MakeGray(this.gameObject, true);
        selectionMark.SetActive( false );
        // ConfirmBonus uses this instance, so it must be called after GetBonus.
        miniloading = new MiniLoadingAnimation( buttonGetBonus ); // появление
    }

    public void ConfirmBonus()
    {
        miniloading.active = false; // исчезновение
        checkMark.SetActive( true );
        buttonGetBonus.SetActive( false );
    }
}
