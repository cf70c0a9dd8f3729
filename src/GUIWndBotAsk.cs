/*
 * Prompts the player to ask friends for help repairing a broken building. TryShow does nothing
 * while a help request is already pending, and picks the cheapest broken building when none is
 * given. It queues the window straight away when offline or signed in to neither network;
 * otherwise it loads the friend list first behind a loading indicator. SetData hides every button,
 * counts the friends who can help, and shows one message with at most one button. A successful
 * login reloads friends through PendRefresh and runs SetData again, while Ask chains two server
 * calls and closes the window.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;
using UnityEngine;

public class GUIWndBotAsk : GUIWindow
{
	public tk2dTextMesh txtBotMessage;
	public SpriteButton btnAsk;
	public SpriteButton btnInvite;
	public SpriteButton btnFBLogin;
	public SpriteButton btnVKLogin;

	#region Elements
	private struct SetDataParams
	{
		public ITileBuilding building;
		public IList<IGameFriend> gfriends;

		public SetDataParams(ITileBuilding building, IList<IGameFriend> gfriends)
		{
			this.building = building;
			this.gfriends = gfriends;
		}
	}

	private ITileBuilding building;
	#endregion

	public static void TryShow(ITileBuilding building = null)
	{
		// A non-empty CurrentAskFriendData means a request is already out, so no second prompt is
		// shown.
		if (!GameFriendsManager.CurrentAskFriendData.IsEmpty)
		{
			return;
		}

		if (building == null)
		{
			TileLayerBuildings buildings = Render.Getlayer_Buildings();
			// When there is no broken building, there is nothing to ask help for.
			building = buildings.FindCheapestBrokenBuilding();
			if (building == null)
			{
				// all buildings OK
				return;
			}
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Show(building);
		}
		else if(!Core.SocialManager.GetProvider<VkontakteProvider>().IsLogined && !Core.SocialManager.GetProvider<FacebookProvider>().IsLogined)
		{
			Show(building);
		}
		else
		{
			// The loading indicator stays up until Show hides it on either outcome; a failed
			// friend load still shows the window, with an empty list.
			ShowLoading();
			GameFriendsManager.GetGameFriends(
				delegate(IList<IGameFriend> gfriends) {
					Show(building, gfriends);
				},
				delegate {
					Show(building);
				});
		}
	}

	private static void ShowLoading()
	{
		WindowsController.ShowLoading(true);
	}

	private static void HideLoading()
	{
		WindowsController.ShowLoading(false);
	}

	private void OnFriendsLoaded(IList<IGameFriend> gfriends)
	{
		WindowsController.ShowLoading(false);
		SetData(new SetDataParams(building, gfriends));
	}

	/// <summary>
	/// A null list becomes an empty list, so the Count call in SetData always has a list to run on.
	/// </summary>
	private static void Show(ITileBuilding building, IList<IGameFriend> gfriends = null)
	{
		HideLoading();
		WindowsController.EnqueueWindow(
			Prefabs.WndBotAsk,
			new SetDataParams(building, gfriends ?? new List<IGameFriend>())
		);
	}

	protected override void Awake()
	{
		base.Awake();

		// Everything starts hidden, and SetData decides what becomes visible.
		txtBotMessage.gameObject.SetActive(false);
		btnAsk.gameObject.SetActive(false);
		btnInvite.gameObject.SetActive(false);
		btnFBLogin.gameObject.SetActive(false);
		btnVKLogin.gameObject.SetActive(false);
	}

	private void SetData(SetDataParams data)
	{
		building = data.building;
		VkontakteProvider vkProvider = Core.SocialManager.GetProvider<VkontakteProvider>();
		FacebookProvider fbProvider = Core.SocialManager.GetProvider<FacebookProvider>();
		// Only real friends who are in the game count; a list of the player, one bot, one friend
		// not in the game and two playing friends gives 2.
		int availableFriendCount = data.gfriends.Count(gf => !gf.isMe() && !gf.isBot() && !gf.isNotInGame());

		btnAsk.gameObject.SetActive(false);
		btnInvite.gameObject.SetActive(false);
		btnFBLogin.gameObject.SetActive(false);
		btnVKLogin.gameObject.SetActive(false);
		string text;
		// Order matters: offline comes first, then a missing login, then no helpers. For example,
		// signed in to VK only with 3 available friends skips the login branch and reaches Ask.
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			text = Localize.Text("bot_message_3");
		}
		else if(!fbProvider.IsLogined && (!vkProvider.IsLogined || availableFriendCount == 0))
		{
			text = Localize.Text("bot_message_4");
			btnFBLogin.gameObject.SetActive(true);
		}
		else if (availableFriendCount == 0)
		{
			text = Localize.Text("bot_message_2");
			btnInvite.gameObject.SetActive(true);
		}
		else
		{
			text = Localize.Text("bot_message_1");
			btnAsk.gameObject.SetActive(true);
		}

		txtBotMessage.gameObject.SetActive(true);
		txtBotMessage.setText(text);
	}

	private void FBLogin()
	{
		ShowLoading();
		// OnLoginResult removes the loading indicator and reloads the friends on success.
		Core.SocialRelationService.Login(
			Core.SocialManager.GetProvider<FacebookProvider>(),
			OnLoginResult
		);
	}

	private void VKLogin()
	{
		ShowLoading();
		Core.SocialRelationService.Login(
			Core.SocialManager.GetProvider<VkontakteProvider>(),
			OnLoginResult
		);
	}

	private void FBInvite()
	{
		// A sent invite closes the window; a failure only hides loading and leaves the window
		// open.
		Core.SocialManager.GetProvider<FacebookProvider>().InviteToApplication(
			Localize.Text("fb_invite_message"),
			delegate(IList<string> a) {
				CloseWithLoading();
			},
			delegate(string a) {
				HideLoading();
			},
			null,
			null
		);
	}

	private void Ask()
	{
		ShowLoading();
		// The first call works out the help needed and returns a calculationId, which the second
		// call uses for the request; a failure at either step closes the window and shows the
		// error popup.
		GameFriendsManager.helpFix_CalcHelpsRequired(
			building,
			delegate(AskFriendData afd) {
				GameFriendsManager.helpFix_Request(
					afd.calculationId,
					building,
					delegate(AskFriendData a) {
						CloseWithLoading();
					},
					CloseWithLoadingAndError,
					true
				);
			},
			CloseWithLoadingAndError
		);
	}

	private void CloseWithLoading()
	{
		HideLoading();
		CloseSelf();
	}

	private void CloseWithLoadingAndError()
	{
		CloseWithLoading();
		GUIErrorPopup.ShowLoadingError();
	}

	private void OnLoginResult(bool succeeded)
	{
		HideLoading();
		if (succeeded)
		{
			PendRefresh();
		}
	}

	private void PendRefresh()
	{
		ShowLoading();

		// On success SetData runs again with the same building, so the message and button follow
		// the new login; on failure only the indicator is hidden.
		var cb2 = cbunch.Add<IList<IGameFriend>>(
			delegate(IList<IGameFriend> gfriends) {
				WindowsController.ShowLoading(false);
				SetData(new SetDataParams(building, gfriends));
			},
			HideLoading
		);

		GameFriendsManager.GetGameFriends(
			cb2.Succeed,
			cb2.Fail
		);
	}
}
