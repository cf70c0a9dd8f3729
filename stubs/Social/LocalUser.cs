// Stand-in support for the sign-in SDK stand-ins (not a vendor API): the one local user that every
// sign-in stand-in signs in (id and name from SOCIAL_USER_ID / SOCIAL_USER_NAME, with fixed defaults), the friends
// the user picks in an invite dialog (SOCIAL_INVITEES),
// and the session each service remembers between runs, kept in PlayerPrefs as a native SDK keeps its own.
using System;
using UnityEngine;

namespace SdkSupport
{
    public static class LocalUser
    {
        public static string UserId => Setting("SOCIAL_USER_ID", "100000000000001");
        public static string UserName => Setting("SOCIAL_USER_NAME", "Local Player");
        public static string FirstName => Split(0);
        public static string LastName => Split(1);

        // The friends the user picks in an invite dialog that was handed no one (SOCIAL_INVITEES, ids joined by commas).
        public static string[] Invitees => Setting("SOCIAL_INVITEES", "100000000000002").Split(',');

        // The access token a service hands out for the local user.
        public static string Token(string service) => service + "-" + UserId + "-local";

        public static bool IsSignedIn(string service) => PlayerPrefs.GetInt(SessionKey(service), 0) == 1;

        public static void SetSignedIn(string service, bool signedIn)
        {
            if (signedIn) PlayerPrefs.SetInt(SessionKey(service), 1);
            else PlayerPrefs.DeleteKey(SessionKey(service));
            PlayerPrefs.Save();
        }

        static string SessionKey(string service) => "SdkStandIn." + service + ".session";

        static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        static string Split(int part)
        {
            string name = UserName.Trim();
            int space = name.IndexOf(' ');
            if (space < 0) return part == 0 ? name : string.Empty;
            return part == 0 ? name.Substring(0, space) : name.Substring(space + 1).Trim();
        }
    }
}
