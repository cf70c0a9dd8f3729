/*
 * Posts to the wall through Provider, using the dictionary last passed to SetParameters, or an
 * empty one if it was never called.
 */
using System.Collections.Generic;

public class VkontakteWallTask : VkontakteTask
{

	Dictionary<string, string> wallParameters = new Dictionary<string, string>();

	public VkontakteWallTask()
	{
	}

	public void SetParameters( Dictionary<string, string> parameters )
	{
		wallParameters = parameters;
	}

	protected override void DoPost()
	{
		Provider.Post( wallParameters );
	}
}
