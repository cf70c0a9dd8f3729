/*
 * Declares quest manager types: an interface for loading old quests from a save context, the quest
 * kinds, and quest states.
 */
using UnityEngine;

public partial class QuestManager
{
	private interface IOldQuestLoadable
	{
		bool Load(SaveContext saveCtx);
	}

	private enum QuestKind : byte
	{
		Main, 
		SubQuest,
		Cancelable,
		SecretLab
	}

	/// <summary>
	/// Состояния квеста
	/// </summary>
	public enum eState
	{
		NULL = -1,
		DEFAULT = 0,
		NEW = 1,
		PROGRESS,
		PREQUEST_PRIZE_READY,
		POSTQUEST_PRIZE_READY,
		POSTQUEST_PRIZE_GOT,
	}

}
