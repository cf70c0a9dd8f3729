/*
 * Holds the wall-post parameters that SetParameters stores and DoPost hands to the provider's Post
 * when the task runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class VkontaktePostTask : VkontakteTask
{
    Dictionary<string, string> wallParameters = new Dictionary<string, string>();

    public void SetParameters(Dictionary<string, string> parameters)
    {
        wallParameters = parameters;
    }

    protected override void DoPost()
    {
        Provider.Post(wallParameters);
    }
}
