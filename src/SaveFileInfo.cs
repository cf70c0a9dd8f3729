/*
 * Persists one save's bytes and a JSON metadata file next to them, and reads them back with
 * integrity checks. Subclasses supply the base name and an optional backup name, and paths are
 * built in the persistent data directory with .dat and .meta.json. A caller stores bytes with
 * SetSaveFileContent and writes them with Commit. Commit checks the files on disk, moves the
 * previous data file to the backup, writes the new data through a temporary file, then writes
 * metadata holding the data hash, the backup hash and a save time. GetSaveFileContent gives the
 * primary and backup files, with their recorded hashes, to SaveFileChooser. The chooser keeps
 * files whose CRC32 checks and prefers one whose hash was recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ALNOMEX;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Information about save file for specified user.
/// </summary>
public abstract class SaveFileInfo : ISaveFileInfo
{
	protected abstract string GetSaveFileNameWithoutExtension();

	protected virtual string GetBackupSaveFile() { return null; }

	protected virtual string GetSaveFileExtension() { return ".dat"; }

	protected virtual string GetMetadataFileExtension() { return ".meta.json"; }

	protected virtual string GetSaveDirectory() { return Application.persistentDataPath; }

	protected string GetPathToSaveFile()
	{
		return Path.Combine(GetSaveDirectory(), GetSaveFileNameWithoutExtension() + GetSaveFileExtension());
	}

	public override string ToString()
	{
		return GetPathToSaveFile();
	}

	protected string GetPathToBackupSaveFile()
	{
		string name = GetBackupSaveFile();
		if (name.IsNullOrEmpty())
			return null;
		return Path.Combine(GetSaveDirectory(), name + GetSaveFileExtension());
	}

	protected string GetPathToMetadataFile()
	{
		return Path.Combine(GetSaveDirectory(), GetSaveFileNameWithoutExtension() + GetMetadataFileExtension());
	}

	/// <summary>
	/// This is the hash stored in metadata: the MD5 and SHA-256 digests of the data are
	/// concatenated as text and hashed with MD5 again. FileData uses the same function, so recorded
	/// and recomputed values compare directly.
	/// </summary>
	static string makeHash(byte[] data)
	{
		string first = Digest.MD5(data) + Digest.SHA256(data);
		return Digest.MD5(first);
	}

	/// <summary>
	/// Discard all cached info.
	/// </summary>
	protected virtual void Clear()
	{
		// Clearing leaves the dictionary empty, which makes the metadata property reload it from
		// disk on next access.
		if (mMetadata != null)
			mMetadata.Clear();
		mDataCached = null;
	}

	/// <summary>
	/// Write data file.
	/// </summary>
	private void SaveData()
	{
		Log.Write("SaveStateFile", "SaveData mDataCached.len={0} mIsSaved={1}", mDataCached, mIsSaved);
		// There is nothing to write when no data was set, or when this data was already written
		// since the last SetSaveFileContent.
		if (mDataCached.IsNullOrEmpty() || mIsSaved)
			return;
		string file = GetPathToSaveFile();
		string tmpFile = file + ".tmp";
		Log.Write("SaveStateFile", "SaveData MakeBackup({0})", file);
		// The backup must be taken before the hash key is overwritten below, because MakeBackup
		// copies the old hash into the backup key.
		MakeBackup(file);
		metadata[hashMetaKey] = makeHash(mDataCached);
		_lastStamp = DateTime.Now;
		metadata[lastMetaKey] = StringConverter.ToString(_lastStamp.Value);
		Log.Write("SaveStateFile", "SaveData File.WriteAllBytes({0}, ...)", tmpFile);
		// Writing to a .tmp file first leaves the existing save untouched if the write fails. The
		// original is deleted before the move because File.Move does not overwrite an existing
		// file.
		File.WriteAllBytes(tmpFile, mDataCached);
		Log.Write("SaveStateFile", "SaveData File.Exists({0})={1}", file, File.Exists(file));
		if (File.Exists(file))
		{
			Log.Write("SaveStateFile", "SaveData File.Delete({0})", file);
			File.Delete(file);
		}
		Log.Write("SaveStateFile", "SaveData File.Move({0}, {1})", tmpFile, file);
		File.Move(tmpFile, file);
		mIsSaved = true;
	}

	/// <summary>
	/// Time of last save state operation.
	/// </summary>
	public DateTime lastSave
	{
		get
		{
			// Sources are tried in order: the time of a save made by this instance, then the
			// "last" metadata entry, then the file write time.
			if (_lastStamp != null)
				return _lastStamp.Value;
			string es;
			if (metadata.TryGetStringValue(lastMetaKey, out es))
				return StringConverter.ToDateTime(es);
			return GetModifiedTime();
		}
	}

	/// <summary>
	/// Falls back to the backup file's write time when the primary is missing, and returns
	/// DateTime.MinValue when neither exists; isExists uses this value as its cache key.
	/// </summary>
	DateTime GetModifiedTime()
	{
		string file = GetPathToSaveFile();
		if (File.Exists(file))
			return File.GetLastWriteTime(file);
		file = GetPathToBackupSaveFile();
		if (!file.IsNullOrEmpty() && File.Exists(file))
			return File.GetLastWriteTime(file);
		return DateTime.MinValue;
	}

	/// <summary>
	/// Move existing file to backup state.
	/// </summary>
	void MakeBackup(string fileName)
	{
		string back = GetPathToBackupSaveFile();
		// Only a primary whose hash is already recorded is moved, so the backup key receives the
		// hash describing the moved file. With no backup name configured, the old file is replaced
		// later in SaveData.
		if (!back.IsNullOrEmpty() && File.Exists(fileName) && metadata.ContainsKey(hashMetaKey))
		{
			if (File.Exists(back))
				File.Delete(back);
			File.Move(fileName, back);
			metadata[backMetaKey] = metadata[hashMetaKey];
		}
	}

	/// <summary>
	/// Write SaveFileMetadata.
	/// </summary>
	void SaveMetadata()
	{
		// Write failures are reported rather than thrown, so Commit still completes once the data
		// file is in place.
		string text = Json.Serialize(metadata);
		string file = GetPathToMetadataFile();
		try
		{
			File.WriteAllText(file, text, Encoding.UTF8);
		}
		catch (Exception e)
		{
			LogMonitor.ReportError(e, false);
		}
	}

	IDictionary<string, object> LoadMetadata()
	{
		return LoadMetadata(GetPathToMetadataFile());
	}

	/// <summary>
	/// Unparseable or null JSON deletes the metadata file and yields an empty dictionary. A missing
	/// file, or JSON that is not an object, also yields an empty dictionary but keeps the file.
	/// </summary>
	static IDictionary<string, object> LoadMetadata(string file)
	{
		if (File.Exists(file))
		{
			string text;
			text = File.ReadAllText(file, Encoding.UTF8);
			object deserializedObject;
			try
			{
				deserializedObject = Json.Deserialize(text);
			}
			catch (Exception)
			{
				LogMonitor.ReportError("[SaveStateFile] Error while geting metadata!", false);
				File.Delete(file);
				return new Dictionary<string, object>();
			}
			if (deserializedObject == null)
			{
				LogMonitor.ReportError("[SaveStateFile] Null metadata!", false);
				File.Delete(file);
				return new Dictionary<string, object>();
			}
			try
			{
				return (IDictionary<string, object>)deserializedObject;
			}
			catch (Exception exc)
			{
				Log.ReportException(exc);
			}
		}
		return new Dictionary<string, object>();
	}

	public IDictionary<string, object> metadata
	{
		get
		{
			// An empty dictionary counts as not loaded, so a missing metadata file is looked up
			// again on every access until the dictionary has entries.
			if (mMetadata == null || mMetadata.Count == 0)
				mMetadata = LoadMetadata();
			return mMetadata;
		}
	}

	public BinarySaveFormat supportedVersion { get { return BinarySaveFormat.READVERSION_STATE_STRING_MAP; } }

	public byte[] GetSaveFileContent()
	{
		// Content set by SetSaveFileContent is returned first, so a load sees data that is still
		// waiting for a Commit.
		if (mDataCached != null)
			return mDataCached;
		SaveFileChooser chooser = new SaveFileChooser();
		string file1 = GetPathToSaveFile();
		string hash1 = null;
		metadata.TryGetStringValue(hashMetaKey, out hash1);
		chooser.AddFile(file1, hash1);

		string file2 = GetPathToBackupSaveFile();
		string hash2 = null;
		metadata.TryGetStringValue(backMetaKey, out hash2);
		chooser.AddFile(file2, hash2);
		// Example: primary Save.dat has a bad CRC32 and BackSave.dat matches its recorded hash.
		// The primary is dropped and the backup is returned, and the log "Bad CRC32 in Save.dat"
		// goes to Log.Error because an error was flagged.
		byte[] data = chooser.GetData();
		// When no file is usable, this throws if the chooser flagged any error and otherwise
		// returns null.
		if (data == null && chooser.containsErrors)
			throw new InvalidOperationException(chooser.GetLog());
		string log = chooser.GetLog();
		if (!log.IsNullOrEmpty())
		{
			if (chooser.containsErrors)
				Log.Error(log);
			else
				Log.Warning(log);
		}
		return data;
	}

	/// <summary>
	/// Check file hash vs value in metadata
	/// </summary>
	static byte[] CheckFileContent(string hash, byte[] data)
	{
		// A recorded hash must match, and the header constructor throws on a short buffer or wrong
		// magic. The CRC32 footer must then verify, and the same array is returned.
		if (!hash.IsNullOrEmpty() && hash != makeHash(data))
			throw new InvalidOperationException("Invalid save file hash in metadata.");

		new BinarySaveHeader(data);

		if (!BinarySaveCRC32Footer.Check(data))
			throw new InvalidOperationException("Invalid save file CRC32.");

		return data;
	}

	public void SetSaveFileContent(byte[] data)
	{
		// Replacing the data resets mIsSaved, so the next Commit writes it even if this instance
		// has saved before.
		mDataCached = data;
		// Context may live between commits.
		mIsSaved = false;
	}

	/// <summary>
	/// Write prepared data to files.
	/// </summary>
	public void Commit()
	{
		// The lock is static, so commits of every SaveFileInfo instance are serialized, not only
		// commits of one file.
		lock (locker)
		{
			CheckExistingMetaAndSaveFiles();
			SaveData();
			SaveMetadata();
		}
	}

	protected static readonly object locker = new object();

	/// <summary>
	/// Check existing of file times.
	/// </summary>
	private void CheckExistingMetaAndSaveFiles()
	{
		// Metadata is read from disk, not from the cached copy. A recorded hash with neither the
		// save nor its backup present means the files are gone, and this is reported with the Meta
		// flag set.
		var loadedMetaData = LoadMetadata();
		if (loadedMetaData.ContainsKey(hashMetaKey))
		{
			if (!File.Exists(GetPathToSaveFile()))
			{
				if (GetPathToBackupSaveFile() == null || !File.Exists(GetPathToBackupSaveFile()))
				{
					ReportErrorSave(false, false, true);
				}
			}
		}
	}

	static void ReportErrorSave(bool save, bool backSave, bool meta)
	{
		// The flag is static, so at most one such report is sent per process.
		if (!saveErrorAlreadyReported)
		{
			LogMonitor.ReportError(string.Format("(Save={0},BackSave={1},Meta={2})", save, backSave, meta));
			saveErrorAlreadyReported = true;
		}
	}

	public bool isExists
	{
		get
		{
			// The CRC check reads whole files, so its result is cached and recomputed only when
			// the newest file write time changes.
			DateTime last = GetModifiedTime();
			if (mIsExists == null || mLastFileTime != last)
			{
				mIsExists = IsExistsCore();
				mLastFileTime = last;
			}
			return mIsExists.Value;
		}
	}
	bool IsExistsCore()
	{
		// A save exists when the primary, or failing that the backup, has a valid CRC32 footer;
		// the metadata hash is not consulted here.
		if (BinarySaveCRC32Footer.Check(GetPathToSaveFile()))
			return true;
		string back = GetPathToBackupSaveFile();
		if (!back.IsNullOrEmpty())
			return BinarySaveCRC32Footer.Check(back);
		return false;
	}

	public bool isMetadataExists
	{
		get
		{
			return File.Exists(GetPathToMetadataFile());
		}
	}

	void DeleteFile(string file)
	{
		if (!string.IsNullOrEmpty(file) && File.Exists(file))
			File.Delete(file);
	}

	public virtual void DeleteFromStorage()
	{
		// Removes the primary, metadata and backup files, each only if present, then drops the
		// cached data and metadata.
		DeleteFile(GetPathToSaveFile());
		DeleteFile(GetPathToMetadataFile());
		DeleteFile(GetPathToBackupSaveFile());
		this.Clear();
	}

	byte[] mDataCached;
	bool mIsSaved;

	const string hashMetaKey = "hash";
	const string backMetaKey = "hashBackup";
	const string lastMetaKey = "last";

	DateTime? _lastStamp;
	IDictionary<string, object> mMetadata;
	static bool saveErrorAlreadyReported;

	DateTime mLastFileTime = DateTime.MaxValue;
	bool? mIsExists;

	/// <summary>
	/// Collects candidate save files and picks one. A candidate is kept only if its CRC32 checks.
	/// Every recorded hash goes into one shared list, whichever file it came with, so either file
	/// may match either hash.
	/// </summary>
	private class SaveFileChooser
	{
		/// <summary>
		/// Add file that should be checked.
		/// </summary>
		public void AddFile(string pathToFile, string hash = null)
		{
			// A null path comes from a save with no backup name, and it always flags an error.
			if (pathToFile.IsNullOrEmpty())
			{
				log("Path is empty.");
				if (!hash.IsNullOrEmpty())
					mKnownHashes.Add(hash);
				mContainsErrors = true;
				return;
			}
			string tag = System.IO.Path.GetFileName(pathToFile);
			if (!File.Exists(pathToFile))
			{
				// A missing file counts as an error only if metadata recorded a hash for it,
				// meaning it should have existed.
				log("File not exist {0}", tag);
				if (!hash.IsNullOrEmpty())
				{
					mKnownHashes.Add(hash);
					mContainsErrors = true;
				}
				return;
			}
			byte[] data;
			try
			{
				data = File.ReadAllBytes(pathToFile);
			}
			catch (Exception exc)
			{
				log(exc.Message);
				if (!hash.IsNullOrEmpty())
					mKnownHashes.Add(hash);
				mContainsErrors = true;
				return;
			}
			AddData(data, tag, hash);
		}

		/// <summary>
		/// Class contains errors.
		/// </summary>
		public bool containsErrors { get { return mContainsErrors; } }

		public bool containsCRC32Errors { get { return mContainsCRC32Errors; } }

		public void AddData(byte[] data, string tag, string hash = null)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (tag.IsNullOrEmpty())
				throw new ArgumentNullException("tag");
			if (BinarySaveCRC32Footer.Check(data))
				mDatas.Add(new FileData(data, tag));
			else
			{
				log("Bad CRC32 in {0}", tag);
				mContainsErrors = true;
				mContainsCRC32Errors = true;
			}
			if (!hash.IsNullOrEmpty())
				mKnownHashes.Add(hash);
		}

		public string GetLog()
		{
			if (mLog.Length == 0)
				return null;
			return mLog.ToString();
		}

		/// <summary>
		/// Entries are joined with ", " into one line; GetLog returns null when nothing was logged.
		/// </summary>
		private void log(string text, params object[] args)
		{
			if (mLog.Length != 0)
				mLog.Append(", ");
			if (args != null && args.Length > 0)
				mLog.AppendFormat(text, args);
			else
				mLog.Append(text);
		}
		
		public byte[] GetData()
		{
			if (mDatas.Count == 0)
			{
				log("Nothing to do");
				return null;
			}
			// Example: candidates are [Save.dat, BackSave.dat] and only the backup matches a known
			// hash. The first pass flags an error, and the second returns the backup and logs
			// "Choose file BackSave.dat".
			if (mKnownHashes.Count > 0)
			{
				bool first = true;
				foreach (var d in mDatas)
				{
					if (mKnownHashes.Contains(d.hash))
					{
						if (!first)
							log("Choose file {0}", d.tag);
						return d.data;
					}
					first = false;
					mContainsErrors = true;
				}
				log("Hash check failed");
			}
			else
			{
				log("Check without hash");
			}
			// Reached when no candidate matched a hash or no hash was recorded. The first
			// CRC-valid candidate is returned, and the result is flagged as an error.
			mContainsErrors = true;
			foreach (var d in mDatas)
			{
				log("Choose file {0} w/o hash check", d.tag);
				return d.data;
			}
			log("This is not reachable code");
			mContainsErrors = true;
			return null;
		}

		bool mContainsErrors = false;
		bool mContainsCRC32Errors = false;

		List<FileData> mDatas = new List<FileData>();
		List<string> mKnownHashes = new List<string>();

		StringBuilder mLog = new StringBuilder();

		class FileData
		{
			public readonly byte[] data;
			public readonly string hash;
			public readonly string tag;

			public FileData(byte[] bytes, string fileTag)
			{
				if (bytes == null)
					throw new ArgumentNullException("bytes");
				tag = fileTag;
				data = bytes;
				// The hash is computed once per candidate with the same makeHash used for
				// metadata.
				hash = makeHash(data);
			}
		}

	}
}
