// Character dialogue config record: one entry of the "Dialogs" table of the Config plist, a list of pages, each
// with the speaking character's image and where it stands on screen.
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class DialogData
{
	public enum Pos
	{
		None,
		BottommL,
		BottommC,
		BottommR,
		CenterL,
		CenterR,
		TopC,
		TopR
	}

	public string name { get; private set; }
	public List<string> image { get; private set; }
	public List<Pos> pos { get; private set; }

	// "Pages": an array of { "Image", "Pos" }; the text of page i is the localisation key dialog_<name>_<i>.
	public static Dictionary<string, DialogData> ParseDialogs(Hashtable plist)
	{
		Dictionary<string, DialogData> items = new Dictionary<string, DialogData>();
		if (plist == null || !plist.Contains("Dialogs"))
			return items;
		foreach (DictionaryEntry kvpair in (Hashtable)plist["Dialogs"])
		{
			Hashtable d = (Hashtable)kvpair.Value;
			DialogData dialog = new DialogData();
			dialog.name = (string)kvpair.Key;
			dialog.image = new List<string>();
			dialog.pos = new List<Pos>();
			ArrayList pages = d.ContainsKey("Pages") ? d["Pages"] as ArrayList : null;
			if (pages != null)
				foreach (object p in pages)
				{
					Hashtable page = p as Hashtable;
					if (page == null) continue;
					string img = BuildingData.Str(page, "Image", string.Empty);
					dialog.image.Add(img.EndsWith(".png") ? Path.GetFileNameWithoutExtension(img) : img);
					dialog.pos.Add(BuildingData.Str(page, "Pos", "None").TryToEnum<Pos>(Pos.None));
				}
			items.Add(dialog.name, dialog);
		}
		return items;
	}

	public string localizedText(int page) { return Localize.Text("dialog_" + name + "_" + page); }
}
