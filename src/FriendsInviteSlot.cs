/*
 * Shows one friend in the invite list, with a name, an avatar that downloads asynchronously, and
 * either a checkbox or a single-invite button. The parent FriendsInvite assigns friend, which
 * restarts the avatar download, and subscribes to CheckChanged to track the selection. Invite
 * sends a one-off invitation and then has the parent window reload.
 */
using UnityEngine;
using ALNOMEX;

public class FriendsInviteSlot : MonoBehaviour
{
    #region fields
    public delegate void CheckChangeHandler(FriendsInviteSlot sender);

    public CheckBoxSpriteButton chkSelect;
    public SpriteButton btnInvite;
    public tk2dTextMesh txtInfo;
    public tk2dTextMesh txtInvited;
    public Renderer photo;
    [HideInInspector]
    public FriendsInvite inviteWindow;

    private FriendAvatarDownloader avatar;

    [HideInInspector]
    public GameObject avatarWaitAnimation;

    private ISocialFriend _friend;

    #region events
    public event CheckChangeHandler CheckChanged;
    #endregion events

    #endregion fields

    #region properties
    public bool isChecked
    {
        get { return chkSelect.state; }
        set { chkSelect.state = value; }
    }

    /// <summary>
    /// The visuals are rebuilt only when a different friend is assigned, so reassigning the same
    /// friend does not restart the avatar download.
    /// </summary>
    public ISocialFriend friend
    {
        get { return _friend; }
        set
        {
            if (value != _friend)
            {
                _friend = value;
                SetupVisual();
            }
        }
    }

    #endregion properties

    #region unity methods
    void Awake()
    {
        // Subscribes after setting the initial state, so this first assignment does not notify the
        // window.
        chkSelect.state = true;
        chkSelect.StateChanged += new CheckBoxSpriteButton.StateChangedHandler(chkSelect_StateChanged);
        if (avatarWaitAnimation == null)
        {
            avatarWaitAnimation = MiniLoadingAnimation.GetMiniloadingObject();
        }
        avatarWaitAnimation.SetLayerRecursively(gameObject.layer);
        avatarWaitAnimation.transform.parent = transform;
    }

    void Start()
    {
        // Centers the loading animation on the photo's bounds, slightly in front of it on the z
        // axis.
        avatarWaitAnimation.transform.position = new Vector3(photo.transform.position.x + photo.GetComponent<Renderer>().bounds.size.x / 2, photo.transform.position.y + photo.GetComponent<Renderer>().bounds.size.y / 2, photo.transform.position.z - 0.1f);
        avatarWaitAnimation.SetActive(false);
    }

    void chkSelect_StateChanged(CheckBoxSpriteButton sender)
    {
        if (CheckChanged != null)
            CheckChanged(this);
    }
    #endregion unity methods

    #region methods

    /// <summary>
    /// Invited friends show only the invited label; otherwise the provider decides between a
    /// checkbox for batch invites and a per-slot invite button.
    /// </summary>
    public void UpdateIsInvited()
    {
        if (chkSelect != null)
            chkSelect.gameObject.SetActive(!friend.invited && friend.provider.multipleInvitationAvailable);
        if (btnInvite != null)
            btnInvite.gameObject.SetActive(!friend.invited && !friend.provider.multipleInvitationAvailable);
        if (txtInvited != null)
            txtInvited.gameObject.SetActive(friend.invited);
    }

    void SetupVisual()
    {
        // Stops any download for the previous friend before starting one for the new friend.
        if (avatar != null)
            avatar.Stop();
        if (_friend == null)
        {
            return;
        }
        Utilities.setText(txtInfo, _friend.firstName + "\n" + _friend.lastName);
        avatar = new FriendAvatarDownloader(this, photo, _friend.avatarUrl, avatarWaitAnimation, _friend.gender);
    }

    void OnDestroy()
    {
        if(avatarWaitAnimation)
            Destroy(avatarWaitAnimation);
    }

    #endregion methods

    #region buttons
    void Invite()
    {
        friend.provider.InviteToApplication(Localize.Text("fb_invite_message"),
            delegate(System.Collections.Generic.IList<string> invited_ids)
            {
                Log.Write("FriendsInvite", "FriendsInvite succeeded");
                // Both outcomes of recording the invite reopen the parent window, so its list and
                // counters reload; an empty reply reopens it directly.
                if (invited_ids.Count > 0)
                    GameFriendsManager.invite(friend.provider.providerId, new string[] { friend.id }, new string[] { string.Empty }, inviteWindow.Reopen, inviteWindow.Reopen);
                else
                    inviteWindow.Reopen();
            },
        delegate(string msg)
        {
            Log.Error("FriendsInvite failed: " + msg);
            OnInviteError();
        },
        null,
        new string[] { friend.id });
    }

    void OnInviteError(string message = null)
    {
        GUIErrorPopup.Show(
            message ?? Localize.Text("invite_error"),
            GUIWndSupport.SupportType.NONE
        );
    }
    #endregion

}
