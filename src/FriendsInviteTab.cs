/*
 * Drives one social provider's tab through three states: not connected, connected and ready to
 * invite, and showing the shared FriendsInvite window. Setting the state swaps which child object
 * is visible and raises StateChanged. The provider property keeps exactly one login-state
 * subscription on the current provider, and the close callback passed to FriendsInvite brings the
 * tab back from Active to Invite.
 */
using System;
using UnityEngine;
using ALNOMEX;

public class FriendsInviteTab : MonoBehaviour
{
  #region fields
  public enum States
  {
    Connect,
    Invite,
    Active
  }
  public tk2dTextMesh lblConnectBonus;
  public tk2dTextMesh lblInviteBonus;
  public GameObject goConnect;
  public GameObject goInvite;
  public GameObject goActive;

  public FriendsInvite friendsInvite;

  private SocialProvider mProvider = null;
  private CancelableBunch cbunch;
  #endregion fields

  #region properties
  public SocialProvider provider
  {
    get { return mProvider; }
    // Unsubscribes from the old provider before switching, so handlers do not pile up; OnDestroy
    // assigns null to detach from the last provider.
    private set
    {
        if (mProvider != null)
            mProvider.LoginStateChanged -= mProvider_LoginStateChanged;
        mProvider = value;
        if (mProvider != null)
        {
            mProvider.LoginStateChanged += mProvider_LoginStateChanged;
            UpdateConnectReward();
        }
    }
  }

  void mProvider_LoginStateChanged(SocialProvider provider)
  {
      UpdateConnectReward();
  }

  private void UpdateConnectReward()
  {
      if (provider != null && provider.IsAvailable && lblConnectBonus != null)
      {
          
          // The connect bonus is shown only to users who have never logged in with this provider.
          lblConnectBonus.GetComponent<Transform>().parent.gameObject.SetActive(!provider.IsLoginedBefore);

      }
  }

  States _state;

  public States state
  {
    get {return _state;}
    private set
    {
      _state = value;
      goConnect.gameObject.SetActive (value == States.Connect);
      goInvite.gameObject.SetActive (value == States.Invite);
      goActive.gameObject.SetActive (value == States.Active);
      
      if (StateChanged != null)
        StateChanged(this);
    }
  }
  #endregion properties

  #region events
  public event Action<FriendsInviteTab> Logined;
  public event Action<FriendsInviteTab> StateChanged;
  #endregion

  #region unity methods
  void Awake()
  {
      cbunch = GetComponentInParent<CancelableBehaviour>().bunch;

    if (lblConnectBonus != null)
	  {
	      Price reward = DataCore.Instance.GetRewardForSocialPost(SocialRewardType.Login);
	      Utilities.setText(lblConnectBonus, StringConverter.ToString(reward.GetAmount()));
	  }
	  else
	  {
	      Log.Error("lblConnectBonus is not set");
	  }
    if (lblInviteBonus != null)
		{
		    Price reward = DataCore.Instance.GetRewardForSocialPost(SocialRewardType.FriendInvite);
		    Utilities.setText(lblInviteBonus, StringConverter.ToString(reward.GetAmount()));
            if (provider != null && provider.IsAvailable)
                lblInviteBonus.GetComponent<Transform>().parent.gameObject.SetActive(true);
		}
		else
		{
		    Log.Error("lblInviteBonus is not set");
		}
  }

  void OnDestroy()
  {
      provider = null;
  }

  #endregion unity methods

  #region methods
  /// <summary>
  /// Connect state sends the user to the connect window; Active closes the list; Invite either
  /// opens the silent invite list or falls back to the provider's modal invite.
  /// </summary>
  public void Invite()
  {
      if (state == States.Connect)
      {
          WindowsController.Instance.CloseAllWindows();
          WindowsController.EnqueueWindow(Prefabs.wndSocialConnect);
      }
      else if (state == States.Active)
      {
          // Closing runs OnFriendsInviteClose, which already sets Invite; the next line sets it
          // again directly.
          friendsInvite.Close(provider);
          state = States.Invite;
      }
      else if (state == States.Invite)
      {
          if ((provider.caps & SocialCaps.InviteSilent) != 0)
          {
              state = States.Active;
              // Re-reads state after the StateChanged handlers have run, so the list opens only if
              // the tab is still Active.
              if (state == States.Active)
                  ShowInviteFriends();
          }
          else if ((provider.caps & SocialCaps.InviteModal) != 0)
          {
              provider.ShowInviteModal();
          }
      }
  }

  public void Connect()
  {
      provider.Login(OnLogin);
  }

  void OnLogin(bool succeeded)
  {
      if (succeeded)
      {
          if (Logined != null)
              Logined(this);
          state = States.Invite;
      }
  }

  /// <summary>
  /// A missing or unavailable provider hides the tab; otherwise the tab starts in Invite or Connect
  /// depending on the provider's current login state.
  /// </summary>
  public void SetProvider(SocialProvider provider)
  {
      this.provider = provider;
      if (provider != null && provider.IsAvailable)
      {
          gameObject.SetActive(true);
          state = provider.IsLogined ? States.Invite : States.Connect;
      }
      else
      {
          gameObject.SetActive(false);
      }
  }

  public void Activate()
  {
      // Active is only reachable for a logged-in provider; otherwise the call logs an error and
      // changes nothing.
      if (!provider.IsLogined)
      {
          Log.Error("Cannot activate invite tab for not connected provider");
          return;
      }
      state = States.Active;
  }

  public void Deactivate()
  {
      if (state == States.Active)
          state = States.Invite;
  }

  void ShowInviteFriends()
  {
      // Picks the logo whose object name matches this tab's GameObject name.
      friendsInvite.ShowLogo(gameObject.name);
      friendsInvite.Open(provider, OnFriendsInviteClose);
  }

  void OnFriendsInviteClose()
  {
      state = States.Invite;
  }
  #endregion methods

}
