/*
 * Fills a card with one save's summary: level, coins, rubies, experience and last-change date. The
 * choose button appears after a one-second delay. FormatDateTime localizes the date from the
 * current interface language code.
 */
using System;
using System.Globalization;
using UnityEngine;

public class SocialChoiceCard : MonoBehaviour
{
    public tk2dTextMesh			lblDescription;
    public tk2dTextMesh			lblLevel;
    public tk2dTextMesh			lblDate;
    public tk2dTextMesh			lblCoins;
    public tk2dTextMesh			lblRubies;
    public tk2dTextMesh			lblExp;
    public tk2dTextMesh			lblChoose;
    public SpriteButton			btnChoose;

    private MiniLoadingAnimation chooseMiniLoading;

    public void Setup(GUIWndSocialChoice.CardInfo cardInfo)
    {
        // Description and button title are overwritten only when non-empty; otherwise the label
        // keeps its existing text.
        if (!string.IsNullOrEmpty(cardInfo.description))
            Utilities.setText(lblDescription, cardInfo.description);

        Utilities.setText(lblLevel, cardInfo.saveInfo.playerLevel);
        Utilities.setText(lblCoins, cardInfo.saveInfo.coins);
        Utilities.setText(lblRubies, cardInfo.saveInfo.rubies);
        Utilities.setText(lblExp, cardInfo.saveInfo.expirience);

        if (!string.IsNullOrEmpty(cardInfo.buttonTitle))
            Utilities.setText(lblChoose, cardInfo.buttonTitle);

        Utilities.setText(lblDate, FormatDateTime(cardInfo.saveInfo.lastChange));

        // The loading animation sits on the button's object while the button is hidden. After one
        // second the timer stops the animation and shows the button.
        chooseMiniLoading = new MiniLoadingAnimation(btnChoose.gameObject, true);
        btnChoose.gameObject.SetActive(false);

        Timer.Delay(this, 1.0f, () =>
                {
                    chooseMiniLoading.active = false;
                    btnChoose.gameObject.SetActive(true);
                });
    }

    static string FormatDateTime(DateTime dt)
    {
		// Russian replaces the culture's month names with GUIWndSaveConflict.monthRU. Russian and
		// Spanish put the day first, while English and every other code use the en-US month-first
		// pattern.
		var ISO639_1_Code = Localize.GetISO639_1_LanguageCode ();
        switch (ISO639_1_Code) {
            case "ru":
                {
                    var ruCI = CultureInfo.CreateSpecificCulture("ru-RU");
                    ruCI.DateTimeFormat.MonthNames = GUIWndSaveConflict.monthRU;
                    return string.Format(ruCI, "{0:d MMMM yyyy, HH:mm}", dt);
                }
            case "es":
                {
                    return string.Format(CultureInfo.CreateSpecificCulture("es-ES"), "{0:d MMMM yyyy, HH:mm}", dt);
                }
            case "en":
            default:
                {
                    return string.Format(CultureInfo.CreateSpecificCulture("en-US"), "{0:MMMM d yyyy, HH:mm}", dt);
                }
        }
	}
}
