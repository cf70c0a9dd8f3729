// Identifier of a kind of map object or of one instance of it.
using System;

[Serializable]
public struct AqGuid
{
    /// <summary>
    /// Null in a default AqGuid. Equality and the hash use only this string, compared ordinally, so
    /// two ids are equal exactly when their strings match.
    /// </summary>
    public string value;

    public AqGuid(string value)
    {
        this.value = value;
    }

    public static AqGuid NewGuid()
    {
        // The "N" format yields 32 hex digits with no hyphens or braces, so a fresh id is never
        // empty.
        return new AqGuid(Guid.NewGuid().ToString("N"));
    }

    public bool IsEmpty { get { return string.IsNullOrEmpty(value); } }

    public static bool operator ==(AqGuid a, AqGuid b) { return a.value == b.value; }
    public static bool operator !=(AqGuid a, AqGuid b) { return a.value != b.value; }
    public override bool Equals(object obj) { return obj is AqGuid && this == (AqGuid)obj; }
    public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
    public override string ToString() { return value ?? string.Empty; }
}
