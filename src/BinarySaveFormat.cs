// Version of the save file, written in its header; a later format has a larger number (QuestManager reads the quest records of this one from 18 on). StateFormat and SerializationFormat name more of these versions.
public enum BinarySaveFormat
{
	UNDEFINED = 0,
	READVERSION_DATA_VAULT = 15,
	READVERSION_STATE_STRING_MAP = 18,
}
