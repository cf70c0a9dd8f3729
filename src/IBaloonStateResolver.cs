/// <summary>
/// Supplies the balloon state that a balloon should currently show.
/// </summary>
public interface IBaloonStateResolver
{
	BaloonState GetBaloonState();
}
