/*
 * Basic social profile: id, first and last name, avatar URL, whether the user has the app, and
 * gender.
 */
using UnityEngine;

public interface ISocialUser
{
	string id { get; }
	string firstName { get; }
	string lastName { get; }
	string avatarUrl { get; }

	bool hasApp { get; }

	UserGender gender { get; }
}
