/*
 * Contract window with three states chosen from DataCore.Instance.Contract. With no contract it
 * offers a small or big contract and blocks closing until one is bought. A running contract shows
 * a countdown that Update refreshes by rerunning SetData every frame. A finished contract shows
 * its reward, which Close then pays out.
 */
using UnityEngine;
using System;

public class GUIWndContract : GUIWindow
{
    public GameObject stateStart;
    public GameObject stateGetReward;
    public GameObject stateInProgress;

    public tk2dTextMesh lbl_SmallProfit;
    public tk2dTextMesh lbl_BigProfit;
    public tk2dTextMesh lbl_new_smallContractText;
    public tk2dTextMesh lbl_new_bigContractText;
    public tk2dTextMesh lbl_new_smallContractValue;
    public tk2dTextMesh lbl_new_bigContractValue;
    public tk2dTextMesh lbl_bigRubyReward;
    public GameObject sprRuby;
    public GameObject sprPlus;

    public tk2dTextMesh lbl_active_reward;
    public tk2dTextMesh lbl_BackCounter;
    public tk2dTextMesh lbl_active_reward_rubies;
    public GameObject spr_active_ruby;

    public tk2dTextMesh lbl_fin_reward;
    public tk2dTextMesh lbl_fin_reward_ruby;
    public GameObject spr_fin_ruby;

    /// <summary>
    /// needUpdate drives the per-frame refresh, rewardIsWaiting makes Close pay the reward, and
    /// isBigActivated switches the ruby bonus display.
    /// </summary>
    bool needUpdate = false;
    bool rewardIsWaiting = false;
    bool isBigActivated = false;

    protected override void Start()
    {
        base.Start();
        SetData();
    }

    void SetData()
    {
        // Every state sets its own panel and flags, so all of them are reset first.
        needUpdate = false;
        stateStart.SetActive(false);
        stateGetReward.SetActive(false);
        stateInProgress.SetActive(false);

        if (DataCore.Instance.Contract == null)
        {
            stateStart.SetActive(true);
            // With no contract, the window can close only through a purchase.
            closingProhibited = true;
            Utilities.setText(lbl_SmallProfit, Contract.SmallContract.Value + string.Empty);
            Utilities.setText(lbl_BigProfit, Contract.BigContract.Value + string.Empty);

            // For each contract, Key is the coin price (it is what the buy handlers spend) and
            // Value is the profit.
            Utilities.setText(lbl_new_smallContractValue, Contract.SmallContract.Key + string.Empty);
            Utilities.setText(lbl_new_bigContractValue, Contract.BigContract.Key + string.Empty);

            lbl_bigRubyReward.gameObject.SetActive(true);
            sprPlus.SetActive(true);
            sprRuby.SetActive(true);
            Utilities.setText(lbl_bigRubyReward, Contract.BIG_CONTRACT_RUBIE_REWARD);

        }
        else
        {
            Contract contract = DataCore.Instance.Contract;
            // A contract counts as big when its reward equals the big contract's profit.
            isBigActivated = contract.Reward == Contract.BigContract.Value;

            if (DataCore.Instance.Contract.SecondsLeft <= 0)
            {
                stateGetReward.SetActive(true);
                rewardIsWaiting = true;
                // Stops the per-frame refresh once the reward state is reached.
                needUpdate = false;
                lbl_fin_reward_ruby.gameObject.SetActive(isBigActivated);
                spr_fin_ruby.SetActive(isBigActivated);
                Utilities.setText(lbl_fin_reward, contract.Reward);
                if (isBigActivated)
                {
                    Utilities.setText(lbl_fin_reward_ruby, Contract.BIG_CONTRACT_RUBIE_REWARD);
                }
            }
            else
            {
                stateInProgress.SetActive(true);
                needUpdate = true;
                // Shows the remaining seconds, truncated to whole seconds, in HH_MM_SS format.
                Utilities.setText(lbl_BackCounter, 
                    Utilities.timeFromInt((int)DataCore.Instance.Contract.SecondsLeft, global::Utilities.TimeFormat.HH_MM_SS));
                Utilities.setText(lbl_active_reward, DataCore.Instance.Contract.Reward.ToString());
                spr_active_ruby.SetActive(isBigActivated);
                lbl_active_reward_rubies.gameObject.SetActive(isBigActivated);
                if (isBigActivated)
                {
                    Utilities.setText(lbl_active_reward_rubies, Contract.BIG_CONTRACT_RUBIE_REWARD);
                }
            }

        }

        alignObjectGroups();
    }

    void Update()
    {
        // The refresh continues only while the in-progress state set needUpdate, so it stops on
        // its own when the contract ends.
        if (needUpdate)
        {
            SetData();
        }
    }

    void BuyBig()
    {
        // The contract is created only if the big contract's coin price can be spent.
        if (DataCore.UseCoins(Contract.BigContract.Key))
        {
            Analytics.ContractStart("big");
            DataCore.Instance.Contract = new Contract(true);
            SceneControl.Instance.mainUIController.ShowContractProgress();
            closingProhibited = false;
            CloseSelf();
        }
    }

    void BuySmall()
    {
        if (DataCore.UseCoins(Contract.SmallContract.Key))
        {
            Analytics.ContractStart("small");
            DataCore.Instance.Contract = new Contract(false);
            SceneControl.Instance.mainUIController.ShowContractProgress();
            closingProhibited = false;
            CloseSelf();
        }
    }

    void Reward()
    {
        String type = "small";
        // The contract's coins are always added; the ruby bonus is added only when the reward
        // matches the big contract's profit.
        DataCore.AddCoins(DataCore.Instance.Contract.Reward, null, true);
        if (DataCore.Instance.Contract.Reward == Contract.BigContract.Value)
        {
            type = "big";
            DataCore.AddRubies(Contract.BIG_CONTRACT_RUBIE_REWARD,true);
        }
        Analytics.ContractFinish(type);
        // Clearing the contract and the flag ensures the reward is paid only once.
        DataCore.Instance.Contract = null;
        rewardIsWaiting = false;
    }

    void GetReward()
    {
        CloseSelf();
    }

    public override void Close()
    {
        // Pays out on any close from the reward state, not only through GetReward.
        if (rewardIsWaiting)
            Reward();
        base.Close();
    }
}
