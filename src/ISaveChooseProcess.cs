/*
 * Inputs for choosing between the cloud save and the local save: both save infos, description
 * texts, a user name, and a callback that takes the SaveChoose value and a bool.
 */
using System;

public interface ISaveChooseProcess
{
	SaveInfo CloudInfo { get; }
	SaveInfo LocalInfo { get; }

	Action<SaveChoose, bool> OnSaveChoose { get; }
	string Description { get; }
	string CloudDescrition { get; }
	string UserName { get; }
}
