using UnityEngine;


    /// <summary>
    /// Holds references for a replay video panel. Its Start and toggle handlers are empty.
    /// </summary>
    public class ReplayPanel : MonoBehaviour
    {

        public GUIAlign aligner;
        public GameObject videoFlashing;
        public GameObject videoBtnIcon;


        void Start()
        {
        

        }


        void VideoRecordingToggle()
        {
        
		}
		
		
	}
