using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.IO;
using System.Globalization;
using dlc;

/*! \brief Класс локализации

		Example:
		Track.Mission.MissionName = Localize.Text ("Track.Mission.MissionName");
*/
public partial class Localize : ILoadingBundleClient
{
	public class LangInfo
	{
		public readonly Localize.Languages lang;
		public readonly string name;
		public readonly string code;
		public readonly string cultureName;

		private CultureInfo _cultureInfo;
		
		public LangInfo(Localize.Languages lang, string code, string cultureName)
		{
			this.lang = lang;
			this.name = lang.ToString();
			this.code = code;
			this.cultureName = cultureName;
		}

		public CultureInfo cultureInfo
		{
			get
			{
				if (_cultureInfo == null)
				{
					_cultureInfo = CultureInfo.CreateSpecificCulture(cultureName);
					//Errata: из-за того что на новой японской прошивке c# стал отдавать дату на текущем языке зашил дату по русски.
					if (name == Languages.Russian.ToString())
					{
						_cultureInfo.DateTimeFormat.MonthNames = monthRU;
					}
				}
				return _cultureInfo;
			}
		}
	}

	/// <summary>
	/// see LangInfo
	/// </summary>
	public enum Languages
	{
		English,
		Spanish,
		Russian,
		Italian,
		Portuguese,
		French,
		German,
		Turkish,
		Korean,
		Polish,
	}

	private const int LANGUAGES_COUNT = (int)Languages.Polish + 1; 

	public static readonly LangInfo[] langInfos = new[] {
	new LangInfo(Languages.English,    		"en", 		"en-US"),
	new LangInfo(Languages.Spanish, 	 	"es", 		"es-ES"),		
	new LangInfo(Languages.Russian, 		"ru", 		"ru-RU"),
	new LangInfo(Languages.Italian,  		"it", 		"it-IT"),
	new LangInfo(Languages.Portuguese,  	"pt", 		"pt-PT"),
	new LangInfo(Languages.French,  		"fr", 		"fr-FR"),
	new LangInfo(Languages.German, 	  		"de", 		"de-DE"),
	new LangInfo(Languages.Turkish,   		"tr", 		"tr-TR"),
	new LangInfo(Languages.Korean,   		"ko", 		"ko-KR"),
	new LangInfo(Languages.Polish,  		"pl", 		"pl-PL"),
	};

	private static Dictionary<string, string> _LanguageCodes = new Dictionary<string, string>();
	
	public static Dictionary<string, string> LanguageCodes
	{
		get 
		{
			if (_LanguageCodes == null || _LanguageCodes.Count == 0)
			{
				_LanguageCodes = langInfos.ToDictionary(li => li.name, li => li.code);
			}
			return _LanguageCodes; 
		}
	}

	private static readonly string[] monthRU = new string[]{"Января","Февраля", "Марта", "Апреля", "Мая", "Июня", "Июля", "Августа", "Сентября", "Октября", "Ноября", "Декабря", string.Empty};
	
	public static string GetLocalizedDateTimeString(DateTime time)
	{
		string lang = Localize.Instance.CurrentLanguage;
		
		CultureInfo culture = langInfos[0].cultureInfo;
		foreach (var li in langInfos)
		{
			if (li.name == lang)
			{
				culture = li.cultureInfo;
				break;
			}
		}
		if (culture.Name == "ru-RU")
		{
			return string.Format( culture, "{0:d MMMM yyyy, HH:mm}", time);
		}
		return string.Format( culture, "{0:MMMM d yyyy, HH:mm}", time);
	}

	// Base part
	private Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	/// Default language
	public const string startingLanguage = "English";

	/// Current language saved in player prefs
	public static string SavedLanguage()
	{
		string lang = PlayerPrefs.GetString("Language", string.Empty);
		
		if (string.IsNullOrEmpty(lang))
		{
			lang = GetSystemLanguage(startingLanguage);
			
			switch (lang)
			{
				case "Russian":
				case "Ukrainian":
				case "Azerbaijani":
				case "Armenian":
				case "Kazakh":
				case "Uzbek":
				case "Kyrgyz":
				case "Belarusian":
					lang = Languages.Russian.ToString();
					break;
			}
			
			if (!langInfos.Any(li => li.name == lang))
			{
				lang = startingLanguage;
			}
		}
		return lang;
	}

	public static LangInfo GetSavedLangInfo()
	{
		string saved = SavedLanguage();
		return langInfos.First(li => li.name == saved);
	}

	public static string GetISO639_1_LanguageCode()
	{
		return GetSavedLangInfo().code;
	}

	public static Languages GetLanguageEnum(string language = null)
	{
		if (string.IsNullOrEmpty(language))
			language = SavedLanguage();
		return (langInfos.FirstOrDefault(li => li.name == language) ?? langInfos[0]).lang;
	}

	public static CultureInfo GetCulture()
	{
		return GetSavedLangInfo().cultureInfo;
	}

	public void SwitchLanguageByISOCode(string param)
	{
		CurrentLanguage = (langInfos.FirstOrDefault(li => li.code == param) ?? langInfos[0]).name; 
		PlayerPrefs.SetString("Language", CurrentLanguage);
	}

	private static Localize instance = null;
	public static Localize Instance {
		get {
			if (instance == null) {
				instance = new Localize ();
				instance.CurrentLanguage = instance.CurrentLanguage;
			}
			return instance;
		}
	}

	public static IEnumerable<string> AllEntries {
		get {
			foreach (var e in Instance.mDictionary)
				yield return string.Format("{0} = {1}", 
				                           e.Key.Replace("\r", string.Empty).Replace("\n", string.Empty), 
				                           e.Value.Replace("\r", string.Empty).Replace("\n", string.Empty));
		}
	}

	private string mLanguage = null;
	public string CurrentLanguage {
		get {
			if (string.IsNullOrEmpty (mLanguage)) {
				CurrentLanguage = SavedLanguage ();
				
				if (string.IsNullOrEmpty (mLanguage)) { // if we still can't figure it out, default to english
					CurrentLanguage = startingLanguage;
				}
			}
			return mLanguage;
		}
		set {
			if( mLanguage != value ) {
				if (string.IsNullOrEmpty(value))
					mDictionary.Clear ();
				else if (Enum.IsDefined (typeof(Localize.Languages), value)) { 
					ALNOMEX.Log.Write("Localize", "CurrentLanguage changing: '{0}' -> '{1}'", mLanguage, value);
					Localize.Languages lang = GetLanguageEnum(value);
					mDictionary.Clear ();
					mLanguage = value;
					PlayerPrefs.SetString("Language", mLanguage);
					GUIWndSettings.SendLangAndNotifSettings();
					foreach (string n in csvNames)
						LoadCSV (n, lang);
				}
				else ALNOMEX.Log.Error("Can`t load language: " + value);
			}
		}
	}
	
	public static bool TrySetLangCode(string code)
	{
		LangInfo langInfo = langInfos.FirstOrDefault(li => li.code == code);
		if (langInfo == null)
		{
			ALNOMEX.Log.Warning("Localize", "TrySetLangCode: code '{0}' not found", code);
			return false;
		}
		ALNOMEX.Log.Warning("Localize", "TrySetLangCode: found code '{0}' for language '{1}'", code, langInfo.name);
		Localize.Instance.CurrentLanguage = langInfo.name;
		return true;
	}

	private void LoadCSV (string name, Localize.Languages lang)
	{
		if (File.Exists (Application.persistentDataPath + "/" + name + ".csv"))
		{
			byte[] localizedText = File.ReadAllBytes (Application.persistentDataPath + "/" + name + ".csv");
			if (localizedText != null && localizedText.Length > 0)
			{
				LoadCSV(name, localizedText, lang);
				return;
			}
		}

		if (!ALNOMEX.AssetBundleLoader.ContainsAsset(name))
		{
			ALNOMEX.Log.Error("Asset with name \"{0}\" doesn't exists", name);
			return;
		}

		TextAsset textAsset = ALNOMEX.AssetBundleLoader.LoadTextAsset(name);
		LoadCSV(name, textAsset.bytes, lang);
	}

	private void LoadCSV (string name, byte[] asset, Localize.Languages lang)
	{
		using (var stream = new MemoryStream(asset))
		using (var reader = new LocalizationTool.CsvTool.CsvFileReader(stream, LocalizationTool.CsvTool.EmptyLineBehavior.NoColumns))
		{
			List<string> row = new List<string> ();
			reader.ReadRow(row);

			int index = -1;
			for (int i=1; i < row.Count; i++) {
				if( row[i] ==  lang.ToString()) {
					index = i;
					break;
				}
			}
			row.Clear();
			if (index <= 0) {
				ALNOMEX.Log.Error("No {0} language in {1}", lang.ToString(), name);
				return;
			}

			while(reader.ReadRow(row)) {
				mDictionary[row[0]] = row[index].IsNullOrEmpty()? row[0] : row[index];
				row.Clear();
			}
		}
	}

	public static void Store(UnityPlayerPrefsStorage storage)
	{
		storage.StoreString("Language");
	}

	public static string GetSystemLanguage(string defaultLanguage = "English")
	{
		string res = defaultLanguage;
#if UNITY_ANDROID
		var clazz = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject localeDefault = clazz.CallStatic<AndroidJavaObject>("getDefault");
		AndroidJavaObject localeUS = clazz.GetStatic<AndroidJavaObject> ("US");
		res = localeDefault.Call<string>("getDisplayLanguage", localeUS);
		ALNOMEX.Log.Trace("LOCALE: " + res);
		return res;
#elif UNITY_IPHONE
		return GetIOSLanguage();
#elif UNITY_EDITOR
		return Application.systemLanguage.ToString();
#else
		return res;
#endif
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public static bool IsSpecSymbolEuro( string c ) {				
		return c == "."  || c == "," || c == "!" || c==  "?" || c == "." || c == "…" || c == ",";
	}
	
	[DebugMenu("Localization", "Current", false)]
	public string[] DebugMenu_Localization_Current(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			CurrentLanguage = name;
			PlayerPrefs.SetString("Language", CurrentLanguage);
		}
		
		return langInfos.Select( li => li.name ).ToArray();
	}

	public static bool GetRandomText(string keyPattern, out string text)
	{
		var keys = new List<string>(Instance.mDictionary.Keys.Where(Wildcard.IsMatch(keyPattern)));
		string key;
		if (keys.TryGetRandomElement(out key))
		{
			text = Localize.Text(key);
			return true;
		}
		text = string.Empty;
		return false;
	}

	public static IEnumerable<KeyValuePair<string, string>> GetKeyTextsByPattern(string keyPattern)
	{
		Wildcard wc = new Wildcard(keyPattern);
		return Instance.mDictionary.Where(pair => wc.Match(pair.Key));
	}

	public static bool HasKey(string key)
	{
		return Instance.mDictionary.ContainsKey(key);
	}
	
	// IMPORTANT: object 'templateParams' must be anonymous objects
	public static string Text( string key, object templateParams = null )
	{
		string text = null;

		if (!Instance.mDictionary.TryGetValue(key, out text)) {
			text = key;
		}

		if (templateParams != null) {
			var templateCollection = templateParams as IDictionary<string, object>;
			if (templateCollection != null)
			{
				text = new StringTemplate(text).ToString(templateCollection);
			}
			else
			{
				text = new StringTemplate(text).ToString(templateParams);
			}
		}

		return text;
	}
	public static string TextChecked(string key)
	{
		string text;
		if (!Instance.mDictionary.TryGetValue(key, out text))
		{
			throw new ArgumentException(string.Format("No localization record for key:{0}; locale:{1}", key, Instance.CurrentLanguage));
		}
		return text;
	}

	// Component part
	public void LocalizeAll()
	{
	    object[] texts4LocalizationFields = GameObject.FindObjectsOfType (typeof(LocalizeTextField));
	    foreach (LocalizeTextField item in texts4LocalizationFields) {
			item.updateText(null);
	    }
	    
	    object[] tkTextMeshes = GameObject.FindObjectsOfType(typeof(tk2dTextMesh));
	    foreach (tk2dTextMesh textMesh in tkTextMeshes)
	    {
	       	if (textMesh.numbersFormatting)
	       	{
				textMesh.text = textMesh.text;
			}
	    }
	}

	public static void UpdateFromABManager()
	{
		ABManager.PendPreloadAssets(csvNames.Select( n => "Assets/Localization/Resources/" + n + ".csv" ).ToArray(), Instance);
	}
	
	bool ILoadingBundleClient.isAlive
	{
		get
		{
			return true;
		}
	}
	
	void ILoadingBundleClient.OnLoadingComplete(string bundleName, string assetName, object assetObj)
	{
		Localize.Languages lang = GetLanguageEnum(CurrentLanguage);
		
		TextAsset textAsset = (TextAsset)assetObj;
		LoadCSV(assetName, textAsset.bytes, lang);
		SaveLoadedCSV(assetName, textAsset);
		PendLocalizeAll();
	}
	
	bool mLocalizeAllPended = false;
	
	private void PendLocalizeAll()
	{
		if (!mLocalizeAllPended)
		{
			mLocalizeAllPended = true;
			Timer.Delay(0.5f, () =>
			{
				mLocalizeAllPended = false;
				LocalizeAll();
			});
		}
	}
	
	private void SaveLoadedCSV(string assetName, TextAsset asset)
	{
		assetName = assetName.Replace("Assets/Localization/Resources", string.Empty);
		if (File.Exists(Application.persistentDataPath + assetName))
		{
			File.Delete(Application.persistentDataPath + assetName);	
		}
		
		StreamWriter fp = new StreamWriter(Application.persistentDataPath + assetName);
		fp.Write (asset.text);
		fp.Close ();
	}

	private static readonly string[] csvNames = new string[] { "Localizations", "LocalizationsBase", "LocalizationsNotifications" };
}
