/*
 * Shows a local save and a cloud save side by side so the player can pick one when they conflict.
 * SetData takes both save summaries, the optional description texts and the choice callback from
 * an ISaveChooseProcess. It fills the labels through UpdateInfo and, after a one-second delay,
 * reveals the two buttons and unlocks choosing. ChooseLocal or ChooseCloud then report the pick
 * through the callback and close the window, which SetData had barred from closing.
 */
using System;
using System.Globalization;
using UnityEngine;

public class GUIWndSaveConflict : GUIWindow
{
    public tk2dTextMesh localLevel;
    public tk2dTextMesh localChangeTime;
    public tk2dTextMesh localCoins;
    public tk2dTextMesh localRubies;
    public tk2dTextMesh localExpirience;
    public GameObject localSaveButton;
    public tk2dTextMesh cloudLevel;
    public tk2dTextMesh cloudChangeTime;
    public tk2dTextMesh cloudCoins;
    public tk2dTextMesh cloudRubies;
    public tk2dTextMesh cloudExpirience;
    public GameObject cloudSaveButton;
    public tk2dTextMesh description;
    public tk2dTextMesh cloudDescription;
    /// <summary>
    /// Stays false until the delay in SetData ends, so both choose methods ignore input that
    /// arrives earlier.
    /// </summary>
    private bool allowChoose;
    private MiniLoadingAnimation localMiniLoading;
    private MiniLoadingAnimation cloudMiniLoading;
    /// <summary>
    /// Russian month names for UpdateInfo. .NET requires MonthNames to hold thirteen entries, so
    /// the last slot is empty for the thirteenth month that the Gregorian calendar lacks.
    /// </summary>
    public static readonly string[] monthRU = new string[]
    {
        "Января",
        "Февраля",
        "Марта",
        "Апреля",
        "Мая",
        "Июня",
        "Июля",
        "Августа",
        "Сентября",
        "Октября",
        "Ноября",
        "Декабря",
        string.Empty
    };
    private SaveInfo cloudInfo;
    private SaveInfo localInfo;
    /// <summary>
    /// Callback taken from the save-choose process; it may be null, which both choose methods check
    /// before calling it.
    /// </summary>
    private Action<SaveChoose, bool> onSaveChoose;

    public GUIWndSaveConflict()
        : base()
    {
    }

    public override string layer
    {
        get
        {
            return "messages";
        }
    }

    protected override void Start()
    {
        base.Start();
        // The mini loading animations are built on the buttons before the buttons are hidden, and
        // the buttons stay hidden until SetData's delay completes.
        this.localMiniLoading = new MiniLoadingAnimation(this.localSaveButton, true);
        this.localSaveButton.SetActive(false);
        this.cloudMiniLoading = new MiniLoadingAnimation(this.cloudSaveButton, true);
        this.cloudSaveButton.SetActive(false);
    }

    private void SetData(ISaveChooseProcess saveChooseProcess)
    {
        // Keeps the window open until a choice is made; each choose method clears this again
        // before CloseSelf.
        this.closingProhibited = true;
        this.cloudInfo = saveChooseProcess.CloudInfo;
        this.localInfo = saveChooseProcess.LocalInfo;
        this.onSaveChoose = saveChooseProcess.OnSaveChoose;
        // Null or empty texts leave these labels with whatever text they already hold.
        if (this.description != null && !string.IsNullOrEmpty(saveChooseProcess.Description))
        {
            Utilities.setText(this.description, saveChooseProcess.Description);
        }
        if (this.cloudDescription != null && !string.IsNullOrEmpty(saveChooseProcess.CloudDescrition))
        {
            Utilities.setText(this.cloudDescription, saveChooseProcess.CloudDescrition);
        }
        this.UpdateInfo();

        // Only after one second are the loading animations stopped, both buttons shown and
        // choosing allowed.
        Timer.Delay(this, 1f, () =>
            {
                this.allowChoose = true;
                this.localMiniLoading.active = false;
                this.localSaveButton.SetActive(true);
                this.cloudMiniLoading.active = false;
                this.cloudSaveButton.SetActive(true);
            });
    }

    private void UpdateInfo()
    {
        string localDT, cloudDT;
        // Picks a culture from the interface language. ru and es put the day before the month
        // name, while en and any other code use en-US with the month name first. For example, day
        // 5 of March at 14:07 reads "March 5 <year>, 14:07" in en and starts with "5" in ru and
        // es; HH gives a 24-hour clock.
        switch (Localize.GetISO639_1_LanguageCode())
        {
            case "ru":
                {
                    // CreateSpecificCulture returns a fresh writable culture, so overriding its
                    // month names affects only this formatting.
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture("ru-RU");
                    culture.DateTimeFormat.MonthNames = monthRU;
                    localDT = String.Format(culture, "{0:d MMMM yyyy, HH:mm}", this.localInfo.lastChange);
                    cloudDT = String.Format(culture, "{0:d MMMM yyyy, HH:mm}", this.cloudInfo.lastChange);
                    break;
                }
            case "es":
                {
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture("es-ES");
                    localDT = String.Format(culture, "{0:d MMMM yyyy, HH:mm}", this.localInfo.lastChange);
                    cloudDT = String.Format(culture, "{0:d MMMM yyyy, HH:mm}", this.cloudInfo.lastChange);
                    break;
                }
            case "en":
            default:
                {
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                    localDT = String.Format(culture, "{0:MMMM d yyyy, HH:mm}", this.localInfo.lastChange);
                    cloudDT = String.Format(culture, "{0:MMMM d yyyy, HH:mm}", this.cloudInfo.lastChange);
                    break;
                }
        }
        // The numbers use the current culture's default int formatting, not the culture chosen
        // above.
        Utilities.setText(this.localLevel, this.localInfo.playerLevel.ToString());
        Utilities.setText(this.localChangeTime, localDT);
        Utilities.setText(this.localCoins, this.localInfo.coins.ToString());
        Utilities.setText(this.localRubies, this.localInfo.rubies.ToString());
        Utilities.setText(this.localExpirience, this.localInfo.expirience.ToString());
        Utilities.setText(this.cloudLevel, this.cloudInfo.playerLevel.ToString());
        Utilities.setText(this.cloudChangeTime, cloudDT);
        Utilities.setText(this.cloudCoins, this.cloudInfo.coins.ToString());
        Utilities.setText(this.cloudRubies, this.cloudInfo.rubies.ToString());
        Utilities.setText(this.cloudExpirience, this.cloudInfo.expirience.ToString());
    }

    private void ChooseLocal()
    {
        if (!this.allowChoose)
        {
            return;
        }
        if (this.onSaveChoose != null)
        {
            // Reports Local with false as the second argument, then lifts the close ban so
            // CloseSelf can close the window.
            this.onSaveChoose(SaveChoose.Local, false);
        }
        this.closingProhibited = false;
        this.CloseSelf();
    }

    private void ChooseCloud()
    {
        if (!this.allowChoose)
        {
            return;
        }
        if (this.onSaveChoose != null)
        {
            this.onSaveChoose(SaveChoose.Cloud, false);
        }
        this.closingProhibited = false;
        // Only the cloud choice shows the loading overlay before closing; the local choice closes
        // without it.
        WindowsController.ShowLoading(true, null);
        this.CloseSelf();
    }
}
