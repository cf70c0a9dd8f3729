/*
 * Typed access to configuration strings kept in DataVault under keys with the "config." prefix.
 * Reads fall back to the caller's default, and writes accept only strings and bools. Save writes
 * an empty record between fences. Load reads a fenced count of name and value pairs into the
 * vault.
 */
using System.IO;

public class GenericConfig
{
    public string this[string Key, string defaultValue]
    {
        get
        {
            string value;
            return TryGetValue(Key, out value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// The default is returned when the key is missing or its text does not parse as a bool.
    /// </summary>
    public bool this[string Key, bool defaultValue]
    {
        get
        {
            string text;
            bool result;
            return TryGetValue(Key, out text) && bool.TryParse(text, out result) ? result : defaultValue;
        }
    }

    public object this[string Key]
    {
        set
        {
            // Null is stored as an empty string; any type other than string or bool throws
            // ArgumentException.
            if (value == null)
            {
                value = string.Empty;
            }
            if (value is bool || value is string)
            {
                SetValue(Key, StringConverter.ToString(value));
                return;
            }
            throw new System.ArgumentException("Only strings and bool supported.");
        }
    }

    public void Save(BinaryWriter writer)
    {
        // Always writes a count of zero, so no entries are persisted; Load reads the same layout
        // of fence, count and fence.
        writer.WriteFence();
        writer.Write(0);
        writer.WriteFence();
    }

    private bool TryGetValue(string name, out string value)
    {
        name = "config." + name;
        return DataVault.TryGetValue(name, out value);
    }

    private void SetValue(string name, string value)
    {
        name = "config." + name;
        DataVault.SetValue(name, value);
    }

    public void Load(IStateLoadContext context)
    {
        BinaryReader reader = context.reader;
        reader.ReadFence();
        int count = reader.ReadInt32();
        for (int i = 0; i != count; i++)
        {
            string name = reader.ReadString();
            string value = reader.ReadString();
            SetValue(name, value);
        }
        reader.ReadFence();
    }
}
