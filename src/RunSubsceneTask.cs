/*
 * Starts a subscene through Core, waits frame by frame while it stays current, then fires
 * Finished; SetSubscene must come first.
 */
using System;
using System.Collections;

public class RunSubsceneTask: Task
{
    public event Action Finished;

    string SubsceneName;

    public RunSubsceneTask()
    {
    }

    public void SetSubscene(string subsceneName)
    {
        SubsceneName = subsceneName;
    }

    public override IEnumerator Run()
    {
        Core.RunSubscene(SubsceneName);
        while(Core.SubsceneName == SubsceneName)
        {
            yield return null;
        }
        Finished.Fire();
    }
}
