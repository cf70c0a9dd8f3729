/*
 * Sends the stored parameters through the provider's API call to the "me/feed" path instead of
 * showing a dialog.
 */
using System.Collections.Generic;

public class FacebookGraphTask : FacebookTask
{
    private Dictionary<string, string> feedParameters;

    public void SetParameters(Dictionary<string, string> parameters)
    {
        this.feedParameters = parameters;
    }

    protected override void DoPost()
    {
        Provider.API(feedParameters, "me/feed");
    }
}
