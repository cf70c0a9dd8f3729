using System;
using UnityEngine;



/// <summary>
/// One named save blob. mDirty is set whenever the stored data changes.
/// </summary>
internal class SaveFileEntry
{
    private string mName;
    private string mHASH;
    private byte[] mData;
    private bool mDirty;

    /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="name"/> is empty or null.</exception>
    public SaveFileEntry(string name, byte[] data)
    {
        if (name.IsNullOrEmpty())
            throw new ArgumentNullException("name");

        mName = name;
        Update(data);
    }

    /// <exception cref="System.ArgumentException">Thrown if <paramref name="data"/> is empty or null.</exception>
    public void Update(byte[] data)
    {
        if (data.IsNullOrEmpty())
            throw new ArgumentException("data");

        string tHASH = ALNOMEX.Digest.MD5(data);

        // The MD5 of the new bytes is compared with the stored one, so resubmitting identical data
        // leaves the entry and its dirty flag untouched.
        if (this.mHASH.IsNullOrEmpty() || this.mHASH != tHASH)
        {
            mHASH = tHASH;
            mData = data;
            mDirty = true;
        }
    }
}
