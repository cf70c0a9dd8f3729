/// <summary>
/// Pairs an index with its string value and derives a key of "_" plus the uppercase hex of the
/// index, for example "_FF" for 255, built on first read and cached because it is never empty.
/// </summary>
public sealed class StateStringId : IStateStringId
{
    private string _stringId;

    public StateStringId(int id, string value)
    {
        this.id = id;
        this.value = value;
    }

    public int id
    {
        get;
        private set;
    }

    public string value
    {
        get;
        private set;
    }

    public string stringId
    {
        get
        {
            if (string.IsNullOrEmpty(_stringId))
            {
                _stringId = string.Format("_{0:X}", id);
            }
            return _stringId;
        }
    }
}
