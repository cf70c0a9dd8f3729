/*
 * Passes its log text to the startup logger once, at Start, only when the text is not empty.
 */
using UnityEngine;

public class StartupPing : MonoBehaviour
{
    public string log;

    private void Start()
    {
        if (!this.log.IsNullOrEmpty())
        {
            ALNOMEX.StartupLogger.Log(this.log);
        }
    }
}
