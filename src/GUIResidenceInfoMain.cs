/*
 * Fills a residence info panel from a building tile. It shows a caption with level, a happiness
 * gauge arrow, smile icon and percentage, rent at four happiness points, and up to three
 * collection item icons. Below the minimum business level it shows a single rent value instead.
 * SetData does all the filling, and UpdateProgressValue updates the rent progress bar separately.
 * When happiness is 0 or less, a help panel opens after one second.
 */
using UnityEngine;
using System.Collections;


public class GUIResidenceInfoMain : MonoBehaviour 
{
	public tk2dTextMesh 	lblCaption;

	public GUIProgressBar	progressRentCollection;		
	public tk2dTextMesh 	lblTimeLeftWorking;

	public GameObject 		caseHappy;
	public GameObject 		caseNoHappy;

	public tk2dTextMesh 	lblProfitNoHappy;

	//happy scheme
	public tk2dBaseSprite 	smileIcon;
	public tk2dTextMesh 	lblHappyValue;

	public GameObject 		btnToStore;

	public GameObject 		helpHappy;
	public tk2dTextMesh 	lblHelpText;

	public GameObject 		arrowAxis;
	public GameObject 		marker0;
	public GameObject 		marker1;
	public GameObject 		marker2;
	public GameObject 		marker3;

	public tk2dTextMesh 	lblRentProfitValue0;
	public tk2dTextMesh 	lblRentProfitValue1;
	public tk2dTextMesh 	lblRentProfitValue2;
	public tk2dTextMesh 	lblRentProfitValue3;

	public tk2dBaseSprite[] itemIcons;

	public GameObject lblCollections;
	public AlignObjects itemsAligner;

	/// <summary>
	/// Gauge arrow z angles in degrees at the band edges, used by getValuebyHappyValue.
	/// </summary>
	const float ARROW_RED			= -57;
	const float ARROW_RED_ORANGE	= -52;
	const float ARROW_ORANGE_YELLOW	= -21;
	const float ARROW_YELLOW_GREEN	= 51;
	const float ARROW_GREEN			= 56;

	private ITileBuilding 	tile;
	private bool			helpOn = false;

	/// <summary>
	/// Indexed by Utilities.GetHappinessIndex to color the happiness percentage.
	/// </summary>
	static readonly Color[] textColors = new Color[] {
		new Color(0.918f, 0.078f, 0.078f),
		new Color(0.953f, 0.541f, 0.102f),
		new Color(1.0f, 0.922f, 0.039f),
		new Color(0.039f, 0.851f, 0.169f)
	};

	//-------------------------------------------------
	private float getValuebyHappyValue( float val )
	{
		// Happiness of 0 or less gives -57. Values below 0.2 lerp from -52 to -21, values below 1
		// lerp from -21 to 51, and 1 or more gives 56. For 0.6: to = 0.4/0.8 = 0.5, so the angle
		// is -21 + 0.5*72 = 15. NaN matches no branch and returns 0.
		float angle = 0;
		if( val <= 0 )
		{
			angle = ARROW_RED;
		}else 
		if( val < 0.2f )
		{
			float to = (val - 0) / 0.2f;
			angle = Mathf.Lerp( ARROW_RED_ORANGE, ARROW_ORANGE_YELLOW, to);
		}else 
		if( val < 1 )
		{
			float to = (val - 0.2f) / (1f - 0.2f);
			angle = Mathf.Lerp( ARROW_ORANGE_YELLOW , ARROW_YELLOW_GREEN , to);
		}else
		if( val >= 1 )
		{
			angle = ARROW_GREEN ;
		}

		return angle;
	}

	//-------------------------------------------------
	public void SetData( ITileBuilding setTile )
	{
		tile = setTile;
		Utilities.setText(lblCaption, tile.BuildData.localizedName.ToUpper(Localize.GetCulture())+", "+Localize.Text("Level_short")+" "+ (tile.Level + 1));

		if (DataCore.Instance.level >= DataCore.Instance.minBusinessBuildingLevel) {
			caseHappy.SetActive( true );
			caseNoHappy.SetActive(false);

			arrowAxis.transform.eulerAngles = new Vector3(0, 0, getValuebyHappyValue(tile.Happiness));

			Render.SwitchSprite(smileIcon, Utilities.GetSmileSpriteName(tile.Happiness));
		
			// Rounded up to whole percent, so 0.341 shows 35.
			Utilities.setText(lblHappyValue, Mathf.CeilToInt(tile.Happiness * 100));
			lblHappyValue.color = textColors[Utilities.GetHappinessIndex(tile.Happiness)];
			// исчезающие цифры - заменены на 4 всегда показывыемых лейбла
			Utilities.setText(lblRentProfitValue0, Utilities.GetRentForHappiness(0.0f, tile));
			Utilities.setText(lblRentProfitValue1, Utilities.GetRentForHappiness(0.1f, tile));
			Utilities.setText(lblRentProfitValue2, Utilities.GetRentForHappiness(0.6f, tile));

			// Exactly one marker is active, for the same happiness bands as the arrow angle.
			marker0.SetActive(tile.Happiness <= 0);	
			marker1.SetActive(tile.Happiness > 0 && tile.Happiness <= 0.2f);	
			marker2.SetActive(tile.Happiness > 0.2f && tile.Happiness < 1);	
			marker3.SetActive(tile.Happiness >= 1);
			
			Utilities.setText(lblRentProfitValue3, Utilities.GetRentForHappiness(1.0f, tile));
		}else{
			caseHappy.SetActive( false );
			caseNoHappy.SetActive( true );

			Utilities.setText(lblProfitNoHappy, Utilities.GetRentForHappiness(0.5f, tile));
		}

		// helpOn keeps the automatic help from toggling an already open panel shut.
		if( !helpOn && tile.Happiness <= 0 )
			StartCoroutine( AutoShowHelp() );

		// Items for collect
		for (int i = 0; i < 3; i++) {
			// Each of the three slots shows only with breakdown enabled and an item at that index.
			if (UserProfile.BreakdownEnabled && i < tile.BuildData.Items.Count) {
				// An item is colored when its index is at most the level, or when the building has
				// more items than upgrades. At level 0, only the first item is colored.
				bool isUnlocked = i <= tile.Level || tile.BuildData.Items.Count > tile.BuildData.Upgrades.Count;

				itemIcons[i].gameObject.SetActive(true);
				Render.SwitchSprite(itemIcons[i], DataCore.Instance.collectionData[tile.BuildData.Items[i]].Image);
				Utilities.FixSpriteScaleByValue(itemIcons[i], 0.15f, 0.15f);
				itemIcons[i].blackAndWhite = !isUnlocked;

			} else {
				itemIcons[i].gameObject.SetActive(false);
			}
		}
		lblCollections.SetActive(UserProfile.BreakdownEnabled && tile.BuildData.Items.Count > 0);
		// Realigned after the icons are shown or hidden.
		itemsAligner.ForceAlign();

	}

	//-------------------------------------------------
	public void UpdateProgressValue(float val, string timeValue)
	{
		progressRentCollection.setValue( val);
		lblTimeLeftWorking.text = timeValue;
	}

	//-------------------------------------------------
	private IEnumerator AutoShowHelp()
	{
		yield return new WaitForSeconds(1);
		ShowHelp();
	}

	//-------------------------------------------------
	private void ShowHelp()
	{
		// Cancels a pending AutoShowHelp before toggling.
		StopAllCoroutines();
		helpOn = !helpOn;
		if( helpOn )
		{
			helpHappy.SetActive( true );
			Utilities.setText(lblHelpText, Localize.Text("house_happy_description"+Utilities.GetHappinessIndex(tile.Happiness) ));

			// The store button is hidden at full happiness. During the happy tutorial, on the
			// tutorial's zero-happiness tile, it gets an arrow instead.
			if (tile.Happiness >= 1) {
				btnToStore.SetActive(false);
			} else if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep > 0 && SceneControl.Instance.tutorial.zeroHappyTile == tile) {
				Render.MakeArrowForSprite(btnToStore, 180, new Vector2(0, -0.20f));
			}

		}else
		{
			helpHappy.SetActive( false );
		}
	}
}
