
/// <summary>
/// Fix has an empty body, so calling it has no effect.
/// </summary>
public static class AssembliesReloadBug
{
	public static void Fix()
	{
	}
} 
