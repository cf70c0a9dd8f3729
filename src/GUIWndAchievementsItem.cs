/*
 * One card in the technology list. SetData draws a placeholder for a null technology, a greyed
 * locked card for technologies above the player's level, or, depending on research level 0 to 4,
 * the cost, a progress bar with its ruby reward, or a finished state. Research spends the coins
 * and sets the level to 1. It then notifies game flow and either closes the parent window during
 * the tutorial or redraws this card.
 */
using UnityEngine;

public class GUIWndAchievementsItem : MonoBehaviour
{
	public tk2dBaseSprite icon;
	public tk2dTextMesh lblTitle;
	public tk2dTextMesh lblDescr;

	public GameObject[] stars;
	public Technology technology;

	public tk2dTextMesh lblLevelValue;

	public tk2dTextMesh costCoins;

	public AlignObjects alignReward;
	public tk2dTextMesh rewardValue;
	public GameObject rewardCoin;
	public GameObject rewardRubie;

	public GUIProgressBar pBar;
	public tk2dTextMesh pBarValue;
	public GameObject btn_Research;

	public GameObject level0CantResearch;
	public GameObject level0Research;

	public GameObject level123Progress;
	public GameObject level4Finished;

	public GameObject soonRibbon;
	public tk2dBaseSprite soonIcon;

	private GUIWndAchievements parentWindow;
    public void SetData(Technology tec, GUIWndAchievements parentW) {
        this.technology = tec;
		this.parentWindow = parentW;
        this.soonRibbon.SetActive(false);

        // The placeholder has no technology data. It shows the "soon" texts, the ribbon and "??"
        // as its level, and is greyed.
        if (this.technology == null) { // in case of placeholder technology
            this.icon.gameObject.SetActive(false);
            this.soonIcon.gameObject.SetActive(true);

            Utilities.setText(lblDescr, Localize.Text("technology_soon_desc"));
            Utilities.setText(lblTitle, Localize.Text("technology_soon"));

            this.level0CantResearch.SetActive(true);
            Utilities.setText(lblLevelValue, "??");
			this.MakeGray(true);
            this.soonRibbon.SetActive(true);
        } 
        else {
            this.icon.gameObject.SetActive(true);
            this.soonIcon.gameObject.SetActive(false);

            Render.SwitchSprite(this.icon, this.technology.data.image);
            Utilities.FixSpriteScaleByValue(this.icon, 0.2f, 0.2f);

            Utilities.setText(this.lblTitle, this.technology.data.localizedName);

            // A technology above the player's level is locked and greyed, and only its required
            // level is shown.
            if (this.technology.data.level > DataCore.Instance.level) {
                Utilities.setText(this.lblDescr, Localize.Text("closed_technology"));
                this.level0CantResearch.SetActive(true);
                Utilities.setText(this.lblLevelValue,  this.technology.data.level+"");
                this.MakeGray(true);
            }
            else {
                this.level0CantResearch.SetActive(false);
                Utilities.setText(this.lblDescr, this.technology.data.localizedDescription);

                // Level 0 shows the research panel, levels 1 to 3 show progress, and 4 or more
                // shows finished. Stars light one per level above 1, so level 4 shows all three.
                this.level0Research.SetActive(this.technology.level == 0);
                if(this.btn_Research.activeInHierarchy)
                    this.btn_Research.name = "btnResearch_" + this.technology.data.name;

                this.level123Progress.SetActive(this.technology.level > 0 && this.technology.level < 4);
                this.level4Finished.SetActive(this.technology.level >= 4);
                this.stars[0].SetActive(this.technology.level > 1);
                this.stars[1].SetActive(this.technology.level > 2);
                this.stars[2].SetActive(this.technology.level > 3);

                if (this.technology.level > 0 && this.technology.level < 4) {
                    // levelNeedItems holds cumulative totals. At level 2 with [10, 30, 60] and 18
                    // produced, the base is 10 and the need is 30, so the bar shows 0.6 and the
                    // text "18 / 30". The text's sum is simply itemsProduced again, and the reward
                    // comes from levelRubyRewards at index level minus 1.
                    int itemsBase = this.technology.level == 1 ? 0 : this.technology.data.levelNeedItems[this.technology.level - 2];
                    int itemsNeed = this.technology.data.levelNeedItems[this.technology.level - 1];
                    int itemsCollected = this.technology.itemsProduced - itemsBase;
                    this.pBar.setValue((float)this.technology.itemsProduced / (float)itemsNeed);
                    Utilities.setText(this.pBarValue, (itemsCollected + itemsBase) + " / " + itemsNeed);
                    Utilities.setText(this.rewardValue, this.technology.data.levelRubyRewards[this.technology.level - 1] + "");
                    this.alignReward.ForceAlign();
                } 
                else {
                    // The cost is written both at level 0 and at level 4 or more.
                    Utilities.setText(this.costCoins, this.technology.data.costGameMoney.ToString() );
                  }
            }
        }
    }

	private void MakeGray(bool gray)
	{
		// Every child sprite except those named "level_bg", and every child text mesh, gets the
		// black-and-white flag.
		tk2dBaseSprite[] sprites = base.gameObject.GetComponentsInChildren<tk2dBaseSprite>();
		for (int i = 0; i < sprites.Length; ++i) {
			tk2dBaseSprite sprite = sprites[i];
			if(sprite.name != "level_bg")
				sprite.blackAndWhite = gray;
		}
		tk2dTextMesh[] texts = base.gameObject.GetComponentsInChildren<tk2dTextMesh>();
		for (int i = 0; i < texts.Length; ++i) {
			tk2dTextMesh text = texts[i];
			text.blackAndWhite = gray;
		}
	}

	void Research()
	{
		if (DataCore.Instance.coins < this.technology.data.costGameMoney) {
			// Nothing is spent. The window is given the shortfall, so a cost of 500 with 320 coins
			// requests 180.
			WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.COINS, this.technology.data.costGameMoney - DataCore.Instance.coins), true, null, null);
		}
		else {
			DataCore.UseCoins(this.technology.data.costGameMoney);
			
			Analytics.TechnologyLearn( technology.data.GetProductIdUsedByTech() );
			AudioManager.PlaySound(AudioManager.SoundID.TECH_RESEARCH, 1f);

			// The technology's level changes before OnResearchComplete runs, so game flow is
			// notified after the state is updated.
			this.technology.level = 1;
			Core.GameFlow.OnResearchComplete(technology.data.name);
			
			if (!DataCore.tutorialFinished)
			{
				this.parentWindow.CloseSelf();
			}
			else{
				// Redrawing with level 1 swaps the research panel for the progress view, and the
				// pointing arrow is hidden.
				this.SetData(technology, parentWindow);
				this.parentWindow.arrow.SetActive(false);
			}
		}
	}
}
