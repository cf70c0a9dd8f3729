/*
 * Carries the data a save choice window needs: the cloud and local save summaries, the callback
 * that receives the choice, and optional description, cloud description and user name texts. All
 * values are set once by the constructor and exposed through read-only properties.
 */
using System;

public sealed class SaveChooseProcess : ISaveChooseProcess
{
    private SaveInfo cloudInfo;
    private SaveInfo localInfo;
    private string description;
    private string cloudDescrition;
    private string userName;
    private Action<SaveChoose, bool> onSaveChoose;

    /// <summary>
    /// The three text arguments default to null, and the save windows test them with
    /// string.IsNullOrEmpty to decide which labels to fill.
    /// </summary>
    public SaveChooseProcess(SaveInfo _cloudInfo, SaveInfo _localInfo, Action<SaveChoose, bool> _onSaveChoose, string _description = null, string _cloudDescrition = null, string _userName = null)
    {
        cloudInfo = _cloudInfo;
        localInfo = _localInfo;
        onSaveChoose = _onSaveChoose;
        description = _description;
        cloudDescrition = _cloudDescrition;
        userName = _userName;
    }

    public SaveInfo CloudInfo
    {
        get 
        {
            return cloudInfo;
        }
    }

    public SaveInfo LocalInfo
    {
        get 
        {
            return localInfo;
        }
    }

    public Action<SaveChoose, bool> OnSaveChoose
    {
        get 
        {
            return onSaveChoose;
        }
    }

    public string Description
    {
        get 
        {
            return description;
        }
    }

    public string CloudDescrition
    {
        get 
        {
            return cloudDescrition;
        }
    }

    public string UserName
    {
        get 
        {
            return userName;
        }
    }
}
