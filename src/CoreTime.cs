using UnityEngine;
using System;

public class CoreTime
{
	public CoreTime ()
	{
		gameStartTime = timeOfSaveFile = lastPauseEnterTime = DateTime.Now;

		// game was not paused yet
		lastUnPauseTime = DateTime.MinValue;
	}

	// this always getting time from start of game
	public static double realtimeSinceStartupD
	{
		get {
			// Uses UtcNow so clock-zone or daylight-saving changes don't shift the measured
			// interval.
			return (DateTime.UtcNow - _realtimeSinceStartupStart).TotalSeconds;
		}
	}

	public static float realtimeSinceStartup
	{
		get {
			// Casting to float loses sub-millisecond precision once the app has run for many
			// hours; use realtimeSinceStartupD where that matters.
			return (float)realtimeSinceStartupD;
		}
	}

	public DateTime GameStartTime {
		get { return gameStartTime;}
	}
	
	public DateTime TimeOfSaveFile {
		get { return timeOfSaveFile;}
	}

	public DateTime LastPauseEnterTime {
		get { return lastPauseEnterTime;}
	}

	public DateTime LastUnPauseTime {
		get { return lastUnPauseTime;}
	}

	public double LastGamePauseTimeoutSeconds {
		get { return lastGamePauseTimeoutSeconds;}
	}

	public double LastGameOffOnTimeoutSeconds {
		get { return lastGameOffOnTimeoutSeconds;}
	}

	public static void Init(){
		// Touching the static field forces the class's static initializer to run now, so the
		// startup time is fixed at this call rather than at first use.
		GC.KeepAlive (_realtimeSinceStartupStart);
	}

	public void OnPause( bool bPaused )
	{
		if (bPaused) {
			lastPauseEnterTime = DateTime.Now;
		} else {
			lastUnPauseTime = DateTime.Now;

			// we can calculate here lastDtSeconds as lastDt, because  lastUnPauseTime - LastPauseEnterTime == total game pause time

			lastGamePauseTimeoutSeconds = ( DateTime.Now - lastPauseEnterTime).TotalSeconds;
		}
	}

	public void OnLoad( DateTime TimeOfSaveFile){
		this.timeOfSaveFile = TimeOfSaveFile;
		// Example: saved at 10:00, loaded at 10:05 gives 300 seconds; a save time in the future
		// gives a negative value.
		lastGameOffOnTimeoutSeconds = ( DateTime.Now - this.timeOfSaveFile).TotalSeconds;
	}





	private DateTime gameStartTime;
	
	private DateTime timeOfSaveFile;

	private DateTime lastPauseEnterTime;
	
	private DateTime lastUnPauseTime;
	
	// difference between lastPauseEnterTime and lastUnPauseTime
	private double lastGamePauseTimeoutSeconds;

	private double lastGameOffOnTimeoutSeconds;

	// use it for time measuings since startup
	private static DateTime _realtimeSinceStartupStart = DateTime.UtcNow;
}
