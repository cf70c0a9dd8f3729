/*
 * Fetches a share card through a session call to "notice.get" and maps the returned "notice"
 * object onto a SocialCard, which is passed to the callback. The request carries the card type,
 * the event parameter, the current ISO 639-1 language code and the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;

public class SocialCard
{
	public string Id { get; set; }
	public string Link { get; set; }
	public string LinkDesc { get; set; }
	public string Picture { get; set; }
	public string Title { get; set; }
	public string Description { get; set; }
	public string UserData { get; set; }
}

public class SocialCardService
{
	public static void GetSocialCard(string cardType, string parameter, string network, Action<SocialCard> callback, bool languageIndependent = false)
	{
		Action<ALNOMEX.JsonObject> getSocialCard = (res) =>
		{
			IDictionary notice = (IDictionary) res["notice"];
			SocialCard card = new SocialCard();
			// id is converted with ToString, so it can be of any type; the other fields are cast
			// and must be strings or null.
			card.Id = notice["id"].ToString();
			card.Link = (string) notice["link"];
			card.LinkDesc = (string) notice["description_link"];
			card.Picture = (string) notice["picture"];
			card.Title = (string) notice["title"];
			card.Description = (string) notice["description"];
			// userdata is optional and stays null when it is absent.
			if (notice.Contains("userdata"))
			{
				card.UserData = (string) notice["userdata"];
			}
			if (callback != null)
			{
				callback(card);
			}
		};

		var languageCode = Localize.GetISO639_1_LanguageCode();
		// The @ prefix escapes the C# keyword so the request field is named event.
		BackEndRequest.CallWithSession("notice.get", new
		{
			name = cardType,
			@event = parameter,
			language = languageCode,
			network = network
		}, getSocialCard, null);
	}
}
