/*
 * Snapshots chosen PlayerPrefs keys and writes them back later. Each Store method copies a key's
 * current value only if the key exists, and storing again replaces the snapshot. RestoreAll writes
 * each saved value back with its saved type. It leaves keys that were absent at store time
 * untouched.
 */
using System.Collections.Generic;

public class UnityPlayerPrefsStorage {
    private Dictionary<string, object> storage = new Dictionary<string, object>();

    public void StoreString(string name)
    {
        if (UnityEngine.PlayerPrefs.HasKey(name))
        {
            storage[name] = UnityEngine.PlayerPrefs.GetString(name);
        }
    }

    public void StoreInt(string name)
    {
        if (UnityEngine.PlayerPrefs.HasKey(name))
        {
            storage[name] = UnityEngine.PlayerPrefs.GetInt(name);
        }
    }

    public void StoreFloat(string name)
    {
        if (UnityEngine.PlayerPrefs.HasKey(name))
        {
            storage[name] = UnityEngine.PlayerPrefs.GetFloat(name);
        }
    }

    public void RestoreAll()
    {
        foreach (KeyValuePair<string, object> item in storage)
        {
            if (item.Value is string)
            {
                UnityEngine.PlayerPrefs.SetString(item.Key, (string)item.Value);
            }
            else if (item.Value is int)
            {
                UnityEngine.PlayerPrefs.SetInt(item.Key, (int)item.Value);
            }
            else
            {
                // Only string, int and float values are ever stored, so anything else here is a
                // float.
                UnityEngine.PlayerPrefs.SetFloat(item.Key, (float) item.Value);
            }
        }
    }
}
