#region

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

#endregion

/// <summary>
///     Creates file with specified data at game startup. Useful at cases when need file for External library
///     that use file pathes, but working at runtime (App Store asset builds).
/// </summary>
public class BinaryDataHolder : MonoBehaviour
{
	[Serializable]
	private class NamedStreamEntry
	{
		[SerializeField] public string Name;

		[SerializeField] public AqMemoryStream Stream;
	}

	[SerializeField] private List<NamedStreamEntry> streams = new List<NamedStreamEntry>();

	private void Awake()
	{
		foreach (var file in streams)
		{
			try
			{
				// FileMode.Create overwrites any file left by an earlier launch.
				using (var targetFile = new FileStream(Path.Combine(Application.persistentDataPath, file.Name), FileMode.Create, FileAccess.Write))
					targetFile.Write(file.Stream.GetBuffer(), 0, (int)file.Stream.Length);
			}
			catch (Exception e)
			{
				// One failing entry is logged and the remaining files are still written.
				ALNOMEX.Log.ReportException(e, false);
			}
		}
	}
}
