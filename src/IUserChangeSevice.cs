/// <summary>
/// Starts a session for a user id together with its token.
/// </summary>
public interface IUserChangeSevice
{
    void StartSession(string uid, string token);
}
