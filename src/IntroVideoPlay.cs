/*
 * On start, reports a screen name to analytics, then loads the comic scene if not yet viewed,
 * otherwise the loading scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroVideoPlay : MonoBehaviour
{
	void Start ()
    {
        GoogleAnalytics.ChangeScreen("Заставка");
        if (!GameInfo.ComixViewed)
        {
            SceneManager.LoadScene("comix2");
            Analytics.ComixStart("comix2");
        }
        else
            SceneManager.LoadScene("Loading");
    }
}
