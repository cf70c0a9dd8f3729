/*
 * Shows a cloud save next to the current device save and lets the player keep one. SetData stores
 * the cloud summary and callback from an ISaveChooseProcess, reads the local summary from
 * CloudSaveService, labels the account and fills the figures; the buttons unlock after one second.
 * Picking either save first opens a captcha confirmation window, and only a confirmed pick fires
 * the callback and closes this window. OnCancel keeps the local save without confirmation. Close
 * also shows a loading overlay until the session has started and the cloud storage check is over.
 */
using System;
using UnityEngine;

public class GUIWndSocialLoad : GUIWindow
{
    public GameObject closelButton;
    public GameObject localSaveButton;
    public GameObject cloudSaveButton;
    public tk2dTextMesh cloudLevel;
    public tk2dTextMesh cloudChangeTime;
    public tk2dTextMesh cloudCoins;
    public tk2dTextMesh cloudRubies;
    public tk2dTextMesh cloudExpirience;
    public tk2dTextMesh description;
    public tk2dTextMesh userName;
    public tk2dTextMesh socialNet;
    public tk2dTextMesh localLevel;
    public tk2dTextMesh localChangeTime;
    public tk2dTextMesh localCoins;
    public tk2dTextMesh localRubies;
    public tk2dTextMesh localExpirience;
    private bool allowChoose;
    /// <summary>
    /// cancelMiniLoading runs on the local save button, cloudMiniLoading on the cloud button, until
    /// SetData's delay ends.
    /// </summary>
    private MiniLoadingAnimation cloudMiniLoading;
    private MiniLoadingAnimation cancelMiniLoading;
    private SaveInfo cloudInfo;
    private SaveInfo localInfo;
    private Action<SaveChoose, bool> onSaveChoose;

    protected override void Start()
    {
        base.Start();
        this.cloudMiniLoading = new MiniLoadingAnimation(this.cloudSaveButton, true);
        this.cloudSaveButton.SetActive(false);
        this.cancelMiniLoading = new MiniLoadingAnimation(this.localSaveButton, true);
        this.localSaveButton.SetActive(false);
        this.closelButton.SetActive(true);
    }

    private void SetData(ISaveChooseProcess saveChooseProcess)
    {
        this.closingProhibited = true;
        this.cloudInfo = saveChooseProcess.CloudInfo;
        // The local figures come from the current save in CloudSaveService, not from the process's
        // LocalInfo.
        this.localInfo = CloudSaveService.Instance.GetCurrentSaveInfo().info;
        this.onSaveChoose = saveChooseProcess.OnSaveChoose;
        // With a user name, this shows the name and, if present, the cloud description in the
        // social network label. Without a user name, that label is hidden and the cloud
        // description goes into the user-name label.
        if (!string.IsNullOrEmpty(saveChooseProcess.UserName))
        {
            Utilities.setText(this.userName, saveChooseProcess.UserName);
            if (!string.IsNullOrEmpty(saveChooseProcess.CloudDescrition))
            {
                this.socialNet.gameObject.SetActive(true);
                Utilities.setText(this.socialNet, saveChooseProcess.CloudDescrition);
            }
        }
        else
        {
            if (this.socialNet != null)
            {
                this.socialNet.gameObject.SetActive(false);
            }
            Utilities.setText(this.userName, saveChooseProcess.CloudDescrition);
        }
        this.UpdateInfo();

        // After one second the loading animations stop, both buttons appear and choices are
        // accepted.
        Timer.Delay(this, 1f, () =>
            {
                this.allowChoose = true;
                this.cloudMiniLoading.active = false;
                this.cloudSaveButton.SetActive(true);
                this.cancelMiniLoading.active = false;
                this.localSaveButton.SetActive(true);
            });
    }

    public override void Close()
    {
        base.Close();

        // Captured once here; the later null checks use Unity's destroyed-object comparison, so
        // the callbacks stop doing work once the scene control is gone.
        var sceneControl = SceneControl.Instance;
        if (sceneControl != null)
        {
            // The overlay shown here is hidden only by the wait below, once the cloud storage
            // check is no longer running.
            WindowsController.ShowLoading(true);
            UserNetworkSessionController.WaitForSessionStart(() =>
                {
                    if (sceneControl != null)
                    {
                        // Returning true keeps the wait going while
                        // SaveFileCloudStorage.isChecking is set. When it clears, the overlay is
                        // hidden and returning false ends the wait.
                        Timer.WaitWhile(
                            sceneControl,
                            () =>
                                {
                                    if (sceneControl == null)
                                        return false;

                                    if (SaveFileCloudStorage.isChecking)
                                        return true;

                                    WindowsController.ShowLoading(false);
                                    return false;
                                },
                            0.1f);
                    }
                },
            sceneControl);
        }
    }

    private void UpdateInfo()
    {
        Utilities.setText(this.cloudLevel, this.cloudInfo.playerLevel.ToString());
        // Dates go through Localize.GetLocalizedDateTimeString rather than per-language format
        // strings.
        Utilities.setText(this.cloudChangeTime, Localize.GetLocalizedDateTimeString(this.cloudInfo.lastChange));
        Utilities.setText(this.cloudCoins, this.cloudInfo.coins.ToString());
        Utilities.setText(this.cloudRubies, this.cloudInfo.rubies.ToString());
        Utilities.setText(this.cloudExpirience, this.cloudInfo.expirience.ToString());
        Utilities.setText(this.localLevel, this.localInfo.playerLevel.ToString());
        Utilities.setText(this.localChangeTime, Localize.GetLocalizedDateTimeString(this.localInfo.lastChange));
        Utilities.setText(this.localCoins, this.localInfo.coins.ToString());
        Utilities.setText(this.localRubies, this.localInfo.rubies.ToString());
        Utilities.setText(this.localExpirience, this.localInfo.expirience.ToString());
    }

    /// <summary>
    /// Keeps the device save without a confirmation window, passing false as the second argument.
    /// </summary>
    private void OnCancel()
    {
        if (!allowChoose)
            return;

        this.onSaveChoose.Fire(SaveChoose.Local, false);
        closingProhibited = false;
        CloseSelf();
    }

    private void ChooseCloud()
    {
        if (!allowChoose)
            return;

        // The close ban is lifted before the confirmation window is queued, whatever the player
        // answers there.
        closingProhibited = false;
        WindowsController.EnqueueWindow(
            Prefabs.wndSocialLoad_Confirm,
            new GUIWndSocialLoadConfirm.WindowParams(
                cloudInfo,
                yes => 
                {
                    // Only a yes reports the cloud choice, shows the loading overlay and closes
                    // this window; a no leaves it open.
                    if(yes)
                    {
                        onSaveChoose.Fire(SaveChoose.Cloud, false);
                        WindowsController.ShowLoading(true);
                        CloseSelf();
                    }
                }),
            true);
    }

    private void ChooseLocal()
    {
        if (!allowChoose)
            return;

        closingProhibited = false;
        WindowsController.EnqueueWindow(
            Prefabs.wndSocialLoad_Confirm,
            new GUIWndSocialLoadConfirm.WindowParams(
                localInfo, 
                yes =>
                {
                    if(yes)
                    {
                        // Unlike the cloud path and OnCancel, the local pick confirmed here passes
                        // true as the second argument and shows no loading overlay.
                        onSaveChoose.Fire(SaveChoose.Local, true);
                        CloseSelf();
                    }
                }),
            true);
    }

}
