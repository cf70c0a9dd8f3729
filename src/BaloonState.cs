/*
 * Holds what the top balloon shows and does: its type, click handler, icon name and forceVisible
 * flag. These are reused in place through CopyFrom and Clear rather than replaced. Equality
 * compares all four fields, with the handler compared by delegate equality, and the hash XORs the
 * same four fields, so equal states always hash alike.
 */
using System.Diagnostics;
using Object = UnityEngine.Object;

/// <summary>
/// baloon state encapsulates the state pf the top baloon
/// </summary>
[DebuggerDisplay("{type} {iconName}")]
public class BaloonState
{
    public BaloonTypeEnum type;
    public System.Action onClick;
    public string iconName;
    /// <summary>
    /// if true, the specific tile is responsible for destroying this baloon
    /// </summary>
    public bool forceVisible;

    public void CopyFrom(BaloonState other)
    {
        this.type = other.type;
        this.onClick = other.onClick;
        this.iconName = other.iconName;
        this.forceVisible = other.forceVisible;
    }

    public void Clear()
    {
        this.type = BaloonTypeEnum.Empty;
        this.onClick = null;
        this.iconName = null;
        this.forceVisible = false;
    }

    /// <summary>
    /// ReferenceEquals covers two nulls or one shared instance. The casts to object keep the null
    /// checks from calling this operator again.
    /// </summary>
    public static bool operator == (BaloonState a, BaloonState b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if ((object)a == null || (object)b == null)
            return false;

        return a.type == b.type && a.onClick == b.onClick && a.forceVisible == b.forceVisible && a.iconName == b.iconName;
    }

    public static bool operator != (BaloonState a, BaloonState b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        var asBaloon = obj as BaloonState;
        if ((object)asBaloon == null)
            return false;

        return this == asBaloon;
    }

    /// <summary>
    /// A missing handler or icon adds 0, which matches the case where == treats two nulls as equal.
    /// </summary>
    public override int GetHashCode()
    {
        var a = type.GetHashCode();
        var b = onClick != null ? onClick.GetHashCode() : 0;
        var c = iconName != null ? iconName.GetHashCode() : 0;
        var d = forceVisible.GetHashCode();

        return a ^ b ^ c ^ d;
    }

    public override string ToString()
    {
        return string.Format("{0} {1}", type, iconName ?? "(noIcon)");
    }
}
