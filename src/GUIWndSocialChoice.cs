/*
 * Lets the player pick one of several save cards, each showing a SaveInfo and a label, and reports
 * the picked index. AskUserChange builds a two-card window for two social providers and queues it.
 * Its init handler fills the cards through SetData: choosing card 0 closes the window at once,
 * while any other card first needs a yes from a confirmation question. The window closes only
 * through ForceClose, and its close handler hands the last chosen index to onComplete.
 */
using System;
using UnityEngine;

public class GUIWndSocialChoice : GUIWindow
{
    public tk2dTextMesh lblTitle;
    public tk2dTextMesh lblDescription;
    public SocialChoiceCard[] cards;

    public override string layer
    {
        get
        {
            return "messages";
        }
    }

    /// <summary>
    /// cardInfos must hold at least as many entries as the cards array, since each card reads its
    /// CardInfo by the same index. Null or empty title and description leave the labels unchanged.
    /// </summary>
    private void SetData(WndData data, Action<GUIWndSocialChoice, int> onChoose)
    {
        this.closingProhibited = true;

        if(!string.IsNullOrEmpty(data.title))
            Utilities.setText(lblTitle, data.title);

        if(!string.IsNullOrEmpty(data.description))
            Utilities.setText(lblDescription, data.description);

        for (int i = 0; i < cards.Length; i++)
            SetupCard(i, data.cardInfos[i], onChoose);
    }

    /// <summary>
    /// SetData forbids closing, so the choice handlers close the window through here after lifting
    /// that ban.
    /// </summary>
    void ForceClose()
    {
        this.closingProhibited = false;
        this.CloseSelf();
    }

    public static void AskUserChange(string[] providerIds, SaveInfo[] saveInfos, Action<int> onComplete)
    {
        // Captured by both lambdas: the choice handler records the picked index here and the close
        // handler reports it. The value is therefore 0 unless a card other than the first was
        // picked last.
        int selectedIndex = 0;
        WindowsController.EnqueueWithInitHandler<GUIWndSocialChoice>(
            Prefabs.WndSocialChoice,
            wnd =>
                {
                    // providerIds and saveInfos each need at least two entries; index 0 fills the
                    // first card and index 1 the second.
                    var firstProviderName = Core.SocialManager.GetProvider(providerIds[0]).locName;
                    var secondProviderName = Core.SocialManager.GetProvider(providerIds[1]).locName;

                    // The localized prompt naming both providers goes in as the description. The
                    // title stays null, so the title label keeps its current text.
                    var wndData = new WndData(
                        new CardInfo[]
                            {
                                new CardInfo(saveInfos[0], firstProviderName),
                                new CardInfo(saveInfos[1], secondProviderName)
                            },
                        Localize.Text(
                            "social_ask_change_user", 
                            new
                            {
                                first = firstProviderName,
                                second = secondProviderName
                            }
                            )
                        );

                    wnd.SetData(
                        wndData, 
                        (w, index) =>
                            {
                                selectedIndex = index;
                                if(selectedIndex == 0)
                                {
                                    w.ForceClose();
                                }
                                else
                                {
                                    // Closing waits until the player confirms; any other answer
                                    // leaves the window open with selectedIndex already set to the
                                    // picked card.
                                    GUIQuestion.ShowAskUserChangeSocial(providerIds[0], providerIds[1], (result) =>
                                        {
                                            switch (result)
                                            {
                                                // The question answers its OK so (nothing answers Yes).
                                                case GUIQuestion.Results.Ok:
                                                case GUIQuestion.Results.Yes:
                                                    w.ForceClose();
                                                    break;
                                                default:
                                                    break;
                                            }
                                        });
                                }
                            });
                },
            true,
            (wnd) =>
                {
                    // Runs when the window closes, so onComplete gets whichever index was stored
                    // last.
                    onComplete.Fire(selectedIndex);
                });
    }


    private void SetupCard(int index, CardInfo cardInfo, Action<GUIWndSocialChoice, int> onChoose)
    {
        this.cards[index].Setup(cardInfo);
        // index is this method's own parameter, so each handler captures its own value. Capturing
        // SetData's loop variable i directly would give every handler the loop's final value.
        this.cards[index].btnChoose.onRelease += () => onChoose(this, index);
    }

    /// <summary>
    /// Window content: the cards plus an optional description and title, both defaulting to null.
    /// </summary>
    public class WndData
    {
        public readonly CardInfo[] cardInfos;
        public readonly string description;
        public readonly string title;

        public WndData(CardInfo[] cardInfos, string description = null, string title = null)
        {
            this.cardInfos = cardInfos;
            this.description = description;
            this.title = title;
        }
    }

    /// <summary>
    /// One card's contents; description and buttonTitle are optional and default to null.
    /// </summary>
    public class CardInfo
    {
        public readonly SaveInfo saveInfo;
        public readonly string description;
        public readonly string buttonTitle;

        public CardInfo(SaveInfo saveInfo, string description = null, string buttonTitle = null)
        {
            this.saveInfo = saveInfo;
            this.description = description;
            this.buttonTitle = buttonTitle;
        }
    }
}
