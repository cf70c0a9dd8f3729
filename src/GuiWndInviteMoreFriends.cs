/*
 * Invite-more-friends prompt whose "don't show again" checkbox is stored in PlayerPrefs as 1 or 0
 * under the class name; onInvite opens the friends window on its invite tab.
 */
using UnityEngine;

public class GuiWndInviteMoreFriends : GUIWindow
{
    public GameObject chkDontShowAgain;

    bool dontShowAgain;

    protected override void Start()
    {
        dontShowAgain = PlayerPrefs.GetInt("GuiWndInviteMoreFriends", 0) == 1;
        chkDontShowAgain.SetActive(dontShowAgain);
    }

    void onInvite()
    {
        WindowsController.ShowLoading(true);
        WindowsController.EnqueueWindow(Prefabs.wndSocialFriends, GUIWndSocialFriends.Tab.InviteList, false);
        CloseSelf();
    }

    void onCheck()
    {
        dontShowAgain = !dontShowAgain;
        chkDontShowAgain.SetActive(dontShowAgain);
    }

    public override void Close()
    {
        // The checkbox state is written whenever Close runs, not on each toggle.
        PlayerPrefs.SetInt("GuiWndInviteMoreFriends", dontShowAgain ? 1 : 0);
        base.Close();
    }
}
