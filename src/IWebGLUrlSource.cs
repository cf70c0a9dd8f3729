/// <summary>
/// Supplies a URL string for WebGL.
/// </summary>
public interface IWebGLUrlSource
{
	string url { get; }
}
