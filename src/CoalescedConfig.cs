/*
 * Keeps a cached copy of the quest config text and, when the bundled config changes, reconciles
 * the player's quest progress with the new version. Init loads the bundled asset and reads the
 * cached text from the save file. When the asset's checksum differs from the stored one, Init
 * records added, removed and modified quests in mContext and then replaces the cache with the
 * asset text. ProcessConfigDiff must run after Init. It walks those recorded differences and
 * adjusts the player's completed quests and XP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ALNOMEX;
using UnityEngine;

class CoalescedConfig {
	static readonly string configName = "Config";
	static readonly string fileName = "xyz.dat";
	/// <summary>
	/// Holds the checksum of the last config asset that Init processed, stored as its decimal
	/// string; isCrcValid compares against it on the next start.
	/// </summary>
	static readonly string fileNameCrc = "xyz.crc";
	/// <summary>
	/// The cached config text; Load fills it from the save file and Precache from the asset, and
	/// GenerateDiff reads it as the previous version before Precache overwrites it.
	/// </summary>
	string strText = string.Empty;
	DiffContext mContext = new DiffContext();

	class QuestInfo {
		public readonly string name;
		public readonly int level;
		public readonly int levelEnd;
		public readonly int earnExp;
		public QuestInfo(QuestData data) {
			this.name = data.name;
			this.level = data.level;
			this.levelEnd = data.levelEnd;
			this.earnExp = data.earnExp;
		}
	}
	/// <summary>
	/// Relative to the cache: Add means the quest exists only in the new asset, Remove means it
	/// exists only in the cached text, Modified means both have it with different fields.
	/// </summary>
	enum DiffKind { Add, Remove, Modified };
	class DiffQuest {
		public readonly DiffKind diffKind;
		public readonly QuestInfo quest;
		/// <summary>
		/// Set only for Modified entries; it holds the asset's version of the quest while quest
		/// holds the cached one.
		/// </summary>
		public readonly QuestInfo questAfter;
		public DiffQuest(DiffKind kind, QuestData quest, QuestData questB=null) {
			this.diffKind = kind;
			this.quest = new QuestInfo(quest);
			if (questB!=null) questAfter = new QuestInfo(questB);
		}
	}

	class DiffContext {
		public Dictionary<string, DiffQuest> quests = new Dictionary<string, DiffQuest>();
		/// <summary>
		/// True once GenerateDiff has recorded at least one difference; ProcessConfigDiff does
		/// nothing otherwise.
		/// </summary>
		public bool actual {get{return quests.Count > 0;}}
	}

	static void WriteLine(string text, params object[] p) {
	}
	
	string FileNameFull {
		get{ return Path.Combine(Application.persistentDataPath, CoalescedConfig.fileName); }
	}
	/// <summary>
	/// Returns false for a missing asset or a missing checksum file, so a first run or a failed
	/// load always counts as changed.
	/// </summary>
	static bool isCrcValid(TextAsset ta) {
		if (ta==null) return false;
		string crcFile = Path.Combine(Application.persistentDataPath, CoalescedConfig.fileNameCrc);
		if (!File.Exists(crcFile))
			return false;

		string crc = ALNOMEX.Crc32.ComputeChecksum(ta.bytes, 0, ta.bytes.Length).ToString();
		string old = File.ReadAllText(crcFile, Encoding.UTF8);
		return old==crc;
	}
	static void saveValidCrc(TextAsset ta) {
		string crcFile = Path.Combine(Application.persistentDataPath, CoalescedConfig.fileNameCrc);
		string crc = ALNOMEX.Crc32.ComputeChecksum(ta.bytes, 0, ta.bytes.Length).ToString();
		File.WriteAllText(crcFile, crc, Encoding.UTF8);
	}

	/// <summary>
	/// The diff is generated only when a cache already exists and the asset's checksum no longer
	/// matches; without a cache the asset is simply copied in. The checksum is saved at the end of
	/// both branches, so the same asset is not diffed twice.
	/// </summary>
	public void Init() {
		TextAsset textAsset = AssetBundleLoader.LoadTextAsset(configName);
		WriteLine("CoalescedConfig::Init()");
		if (File.Exists(FileNameFull)) {
			WriteLine("{0} exists. so Load()", FileNameFull);
			Load(textAsset);
			if (!isCrcValid(textAsset)) {
				if (textAsset!=null) {
					WriteLine(" -- and GenerateDiff");
					// This must come before Precache, because Precache replaces strText, which is
					// the old version that the diff compares against.
					GenerateDiff(textAsset);
					WriteLine(" -- finally Precache()");
					Precache(textAsset);
				} else {
					WriteLine(" -- nothing to do, asset not loaded.");
				}
			} else {
				WriteLine(" -- Processed before, nothing to do");
			}
		} else {
			WriteLine("{0} not exist. so Precache()\n", FileNameFull);
			if (textAsset!=null)
				Precache(textAsset);
		}
		if (textAsset!=null) {
			saveValidCrc(textAsset);
		}
		textAsset = null;
	}
	public string Text {
		get{ return strText; }
	}

	static Dictionary<string, QuestData> LoadQuestData(string text) {
		Hashtable configs = new Hashtable();
		PListManager.ParsePListFileFromText(text, ref configs);
		return QuestData.ParseQuests(configs);
	} 
	/// <summary>
	/// configA is the new asset and configB is the cached text. Keys found only in A become Add and
	/// keys found only in B become Remove. Keys found in both become Modified when any compared
	/// field differs.
	/// </summary>
	void GenerateDiff(TextAsset ta) {
		Dictionary<string, QuestData> configA = LoadQuestData(ta.text);
		Dictionary<string, QuestData> configB = LoadQuestData(strText);
		
		foreach (KeyValuePair<string, QuestData> idA in configA) {
			if (!configB.ContainsKey(idA.Key)) {
				mContext.quests.Add(idA.Key, new DiffQuest(DiffKind.Add, idA.Value));
			}
		}
		foreach (KeyValuePair<string, QuestData> idB in configB) {
			if (!configA.ContainsKey(idB.Key)) {
				mContext.quests.Add(idB.Key, new DiffQuest(DiffKind.Remove, idB.Value));
			}
		}
		// Modified entries store the cached quest first and the asset quest second, and
		// ProcessConfigDiff relies on this order.
		foreach (KeyValuePair<string, QuestData> idB in configB) {
			QuestData quest=null;
			if (configA.TryGetValue(idB.Key, out quest) ) {
				if (!CompareQuestData(idB.Value, quest))
					mContext.quests.Add(idB.Key, new DiffQuest(DiffKind.Modified, idB.Value, quest));
			}
		}
	}
	bool CompareQuestTasks(QuestData a, QuestData b) {
		bool r = true;
		r = a.tasks.Count == b.tasks.Count;
		for (int i=0; i<a.tasks.Count; i++) {
			r = r && a.tasks[i]==b.tasks[i];
		}
		return r;
	}
	/// <summary>
	/// Compares only type, root, rewards and the level range, so quests that differ in other fields
	/// count as unchanged.
	/// </summary>
	bool CompareQuestData(QuestData a, QuestData b) {
		bool r = true;
		r = r && (a.questType == b.questType);
		r = r && (a.root == b.root);
		r = r && (a.earnExp == b.earnExp);
		r = r && (a.earnGameMoney == b.earnGameMoney);
		r = r && (a.earnRealMoney == b.earnRealMoney);
		r = r && (a.level == b.level);
		r = r && (a.levelEnd == b.levelEnd);
		return r;
	}
	/// <summary>
	/// Deletes the old save file before writing the asset text in its place.
	/// </summary>
	void Precache(TextAsset ta) {
		if (File.Exists(FileNameFull))
			File.Delete(FileNameFull);
		strText = OmmitBOM(ta);
		Save();
	}
	/// <summary>
	/// A StreamReader with byte-order-mark detection on strips any leading BOM from the asset bytes
	/// and decodes them in the encoding that mark indicates.
	/// </summary>
	string OmmitBOM(TextAsset textAsset) {
		string s = string.Empty;
		using(MemoryStream ms=new MemoryStream(textAsset.bytes))
		using(StreamReader sr=new StreamReader(ms, true)) {
			s = sr.ReadToEnd();
		}
		return s;
	}
	void Load(TextAsset ta){
		try {
			// Save passes the same 12345 argument. If the reader comes back null or reading
			// throws, the cache is rebuilt from the asset.
			using (BinaryReader br = GenericFileChecked.ReadFrom(FileNameFull, true, 12345)) {
				if (br==null) {
					Precache(ta);
					return;
				}
				strText = br.ReadString();
			}
		} catch(System.Exception e) {
			LogMonitor.ReportError(e, false);
			if (ta!=null)
				Precache(ta);
		}
	}
	void Save() {
		// BinaryWriter.Write(string) writes a length-prefixed string, which the ReadString in Load
		// reads back.
		using (BinaryWriter bw = new BinaryWriter(new MemoryStream())) {
			bw.Write(strText);
			GenericFileChecked.SaveTo(FileNameFull, bw, 12345);
		}
	}

	public void ProcessConfigDiff(DataCore data) {
		QuestManager qm = data.questManager;
		if (!mContext.actual) return;
		// Each entry's key is the quest id, and quest holds the asset version for Add and the
		// cached version for Remove.
		foreach (KeyValuePair<string, DiffQuest> kv in mContext.quests) {
			switch (kv.Value.diffKind) {
				case DiffKind.Add:
					// A new quest that ends below the player's level counts as already completed.
					if (kv.Value.quest.levelEnd < data.level) {
						qm.completeQuests.Add(kv.Key);
						WriteLine("00 Case: {0}\n", kv.Value.quest.name);
					}
					break;
				case DiffKind.Remove:
					if (qm.completeQuests.Contains(kv.Key)) {
						// A completed quest that was removed and ends at the player's current
						// level has its XP reward taken back.
						if (kv.Value.quest.levelEnd == data.level) {
							int xp = data.xp;
							data.xp -= kv.Value.quest.earnExp;
							WriteLine("01 Case: {0}; A.xp={1};diff.xp={2}; B.xp={3}\n", kv.Value.quest.name, xp, kv.Value.quest.earnExp, data.xp);
						}
					}
					else if (qm.quests.Count == 0 && qm.GetCurrentQuestsCount()==0 ) {
						// When no quests remain, the player gets enough XP to reach the level
						// threshold. For example, with levelsXP[level-1]=500 and xp=420, 80 is
						// added and xp becomes 500.
						int xp = data.levelsXP[data.level-1]-data.xp;
						data.xp += xp ;
						WriteLine("02 Case: {0} - destroyed. last quest. so xp added:{1} and xp={2}", kv.Value.quest.name, xp, data.xp);
					}
					break;
				case DiffKind.Modified:
					if (kv.Value.quest.earnExp != kv.Value.questAfter.earnExp && kv.Value.questAfter.levelEnd==data.level) {
						if (qm.completeQuests.Contains(kv.Key)) {
							// Subtracts old reward minus new reward. With 100 going down to 60,
							// the player loses 40 XP; if the reward went up, consume is negative
							// and XP rises.
							int consume = kv.Value.quest.earnExp - kv.Value.questAfter.earnExp;
							int xp = data.xp;
							data.xp -= consume;
							WriteLine("03 Case: {0};  difference in quest XP. {1} xp substracted from {2} to {3}\n", kv.Value.quest.name, consume, xp, data.xp);
						}
					}

					if (kv.Value.quest.level != kv.Value.questAfter.level) {
						bool bContinueIgnore = false;
						// A completed quest that now starts at or below the player's level and
						// still covers it is left alone. Any other level change marks the quest
						// complete.
						if (kv.Value.questAfter.level <= data.level && qm.completeQuests.Contains(kv.Key) && kv.Value.questAfter.levelEnd>=data.level ) {
							bContinueIgnore = true;
						}

						if (!bContinueIgnore) {
							qm.completeQuests.Add(kv.Key);
							WriteLine("04.1 Case: {0}\n", kv.Value.quest.name);
						}
						// A quest whose new range ends below the player's level is also marked
						// complete.
						if (kv.Value.questAfter.levelEnd < data.level) {
							qm.completeQuests.Add(kv.Key);
							WriteLine("04.2 Case: {0}\n", kv.Value.quest.name);
						}
					}
					break;
				default:
					break;
			}
		}
	}

}
