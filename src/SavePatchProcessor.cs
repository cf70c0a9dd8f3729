/*
 * Runs a fixed list of save patches, in list order, after a save is loaded.
 */
using System.Collections.Generic;

public static class SavePatchProcessor
{
	public static void ProcessAll(DataCore dataCore, BinarySaveFormat loaded, BinarySaveFormat current)
	{
		var patchesToProcess = new List<AbstractSavePatch>
									{
										new SavePatchBuildingIds(),
										new SavePatch0(dataCore.configCustom.savePathc0),
										new SavePatch1()
									};

		foreach(AbstractSavePatch savePatch in patchesToProcess)
        {
			bool processPatch = !savePatch.IsVersioned;
			// Unversioned patches always run; a versioned one needs loaded at or below VersionFrom
			// and current at or above VersionTo.
			processPatch |= (loaded <= savePatch.VersionFrom) && (current >= savePatch.VersionTo);

			if(processPatch)
				savePatch.Process();
		}
    }	
}
