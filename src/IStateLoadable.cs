/// <summary>
/// Object that restores its own state from a load context.
/// </summary>
public interface IStateLoadable
{
    void Load(IStateLoadContext ctx);
}
