/*
 * Builds a cloud save record from the server's JSON reply: numeric fields fill the save info and
 * metadata, and the encoded save content is hash-checked, then decoded into raw bytes.
 */
using System;
using System.Globalization;
using System.Collections;
using ALNOMEX;

public sealed class LastSaveInfo : ISaveInfo
{
	public LastSaveInfo(JsonObject data)
	{
		IDictionary saveInfo = (IDictionary)data["save_last"];
		// Numbers arrive boxed as long, so each is unboxed as long before narrowing to int;
		// unboxing straight to int would throw.
		mInfo.playerLevel = (int)(long)saveInfo["level"];
		mInfo.expirience = (int)(long)saveInfo["exp"];
		mInfo.coins = (int)(long)saveInfo["money"];
		mInfo.rubies = (int)(long)saveInfo["rubies"];
		mMetadata.countPays = (int)(long)saveInfo["pays_count"];
		mMetadata.countSessions = (int)(long)saveInfo["sessions_count"];
		
		string saveDate = (string)saveInfo["save_date"];
		mInfo.lastChange = DateTime.Parse(saveDate, System.Globalization.DateTimeFormatInfo.InvariantInfo);
		
		string saveContent = (string)saveInfo["save_content"];
		if (!saveContent.IsNullOrEmpty())
		{
			// Validate hash.
			string receivedHash = (string)saveInfo["hash"];
			// A mismatch throws FormatException, which the cloud storage status check catches and
			// reports.
			if (Digest.MD5(saveContent) != receivedHash)
			{
				throw new FormatException("Save file from server has wrong hash.");
			}
		}

		mData = SaveFileEncoder.Decode(saveContent);
	}

	public SaveInfo info
	{
		get { return mInfo; }
	}

	public SaveMetadata metadata
	{
		get { return mMetadata; }
	}

	public byte[] data
	{
		get { return mData; }
	}

	SaveInfo mInfo;
	SaveMetadata mMetadata;
	byte[] mData;
}
