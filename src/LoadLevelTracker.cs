/*
 * Reloads the active scene through a lazily created singleton component, running the load as a
 * coroutine. Requests are ignored until Activate has been called, while a reload is still running,
 * or when the active scene is the Kakao login scene.
 */
using UnityEngine;
using System.Collections;
using ALNOMEX;

using UnityEngine.SceneManagement;

public class LoadLevelTracker : MonoBehaviour 
{
    //*----------------------------------------------
	
	//@ singleton
	//*----------------------------------------------
	
	static LoadLevelTracker mInstance;
	public static LoadLevelTracker instance
	{
		get
		{
			// Created on first access and cached in the static field.
			if ( mInstance == null )
				mInstance = PersistentGameObject.GetOrAddComponent<LoadLevelTracker>( "LoadLevelTracker" );
			return mInstance;
		}
	}
	
    //*---------------------------------------------
	
	//@ activate
	//*----------------------------------------------
	
	static bool mIsActive = false;

	public static void Activate()
	{
		mIsActive = true;
	}
	
    //*---------------------------------------------
	
	//@ service
	//*----------------------------------------------	

    public bool isLoading { get; private set; }

	public void ReloadCurrentLevel()
	{
        if ( !mIsActive )
        {
            Log.Write( "LoadLevelTracker", "ReloadCurrentLevel(). Service is not active yet. Ignored" );
            return;
        }

        if ( instance.isLoading )
        {
            Log.Warning( "LoadLevelTracker::ReloadCurrentLevel is already pended. Ignored" );
            return;
        }
		
		if( SceneManager.GetActiveScene().name == "Login_kakao"){
			Log.Warning( "LoadLevelTracker::Kakao login. Ignored" );
			return;
		}
		

        instance.StartCoroutine( ReloadCurrentLevelRoutine() );
	}	

	IEnumerator ReloadCurrentLevelRoutine()
	{
        Log.Write( "ReloadCurrentLevelRoutine", "Started" );

		// Set here and cleared only after the load completes, so requests made in between are
		// rejected.
		isLoading = true;

        System.GC.Collect();
        
        yield return new WaitForEndOfFrame();

        // Loads by build index in Single mode, which replaces all loaded scenes with a fresh copy
        // of the active one.
        yield return SceneManager.LoadSceneAsync( SceneManager.GetActiveScene().buildIndex, LoadSceneMode.Single );

        isLoading = false;

        Log.Write( "ReloadCurrentLevelRoutine", "Ended" );
	}

}
