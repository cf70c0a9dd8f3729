/*
 * Keeps feed parameters and shows the provider's feed dialog with them when the task posts.
 */
using System.Collections.Generic;

public class FacebookFeedTask : FacebookTask
{
    private Dictionary<string, string> feedParameters;

    public void SetParameters(Dictionary<string, string> parameters)
    {
        // If this is not called before posting, the field is still null when DoPost passes it on.
        this.feedParameters = parameters;
    }

    protected override void DoPost()
    {
        this.Provider.ShowFeedDialog(this.feedParameters);
    }
}
