/*
 * Plays a full-screen intro movie once, then loads nextScene if one is set.
 */
using System.Collections;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using UnityEngine.SceneManagement;
using ALNOMEX;

public class MoviePlay : MonoBehaviour {
    public Color backColor;
    public bool playOnStart;
    public string nextScene;

    private bool _isPlaying;

    private void Start() {
        if (playOnStart) {
            Play();
        }
    }

    public void Play() {
        Log.Write("MoviePlay", "Play _isPlaying={0}", _isPlaying);
        if (_isPlaying) {
            return;
        }
        StartCoroutine(PlayCoroutine());
    }

    private IEnumerator PlayCoroutine() {
        Log.Write("MoviePlay", "PlayCoroutine start");
        // Guards Play against starting a second coroutine while this one runs.
        _isPlaying = true;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // The SoundEffectsEnabled preference, default 1, selects the voiced file; any other value
        // picks the version without voice.
        var filePath = PlayerPrefs.GetInt("SoundEffectsEnabled", 1) == 1 ? "obnenix/ObnenixGame.mp4" : "obnenix/ObnenixGame_no_voice.mp4";
        Handheld.PlayFullScreenMovie(filePath, backColor, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
        // Two more end-of-frame waits follow playback before the flag is cleared and the next
        // scene loads.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        _isPlaying = false;
        Log.Write("MoviePlay", "PlayCoroutine nextScene='{0}'", nextScene);
        if (!string.IsNullOrEmpty(nextScene)) {
            SceneManager.LoadScene(nextScene);
        }
    }
}
