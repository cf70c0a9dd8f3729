// The bridge to the web page that hosts the WebGL build: the data the page starts the game with (which social
// network launched it). Outside WebGL there is no page: Init leaves the data empty.
using ALNOMEX;

public static class WebGLPlugin
{
	public class InitialData
	{
		public string providerId = string.Empty;
	}

	public static InitialData initialData = new InitialData();

	public static void Init()
	{
		Log.Write("WebGLPlugin", "no web page: no initial data");
		initialData = new InitialData();
	}
}
