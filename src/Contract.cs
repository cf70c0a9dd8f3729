/*
 * A timed contract that counts down from a fixed wait and then queues its window once. Rewards
 * come from a small or big tier, each a pair whose Value is used as the reward. Under price
 * variant "b", both numbers of a tier are multiplied by ten, so the small tier becomes 500 and
 * 2000.
 */
using System;
using System.Collections.Generic;

public class Contract
{
    /// <summary>
    /// 16 hours, or 57600 seconds.
    /// </summary>
    public const double WaitTimeSeconds = 16 * 60 * 60;

    private static readonly KeyValuePair<int, int> mSmallContract = new KeyValuePair<int, int>(50, 200);
    private static readonly KeyValuePair<int, int> mBigContract = new KeyValuePair<int, int>(200, 1000);
    public static readonly int BIG_CONTRACT_RUBIE_REWARD = 10;
    public static KeyValuePair<int, int> SmallContract
    {
        get
        {
            return ABTester.GetValue("price").ToLower().Equals("b") ?
                new KeyValuePair<int, int>(mSmallContract.Key * 10, mSmallContract.Value * 10) : mSmallContract;
        }
    }
    public static KeyValuePair<int, int> BigContract
    {
        get
        {
            return ABTester.GetValue("price").ToLower().Equals("b") ?
                new KeyValuePair<int, int>(mBigContract.Key * 10, mBigContract.Value * 10) : mBigContract;
        }
    }

    public double SecondsLeft { get; set; }
    public int Reward { get; set; }

    private bool contractWindowIsOpen;

    public Contract(bool isBig)
    {
        this.SecondsLeft = WaitTimeSeconds;
        this.Reward = isBig ? BigContract.Value : SmallContract.Value;
    }

    public Contract(int reward, double secondsLeft)
    {
        this.Reward = reward;
        this.SecondsLeft = secondsLeft;
    }

    public void UpdateTime(double timeElapsed)
    {
        // Clamped at zero so repeated updates never go negative.
        this.SecondsLeft = Math.Max(0d, this.SecondsLeft - timeElapsed);

        // contractWindowIsOpen makes this run once per object; the window is queued unless it is
        // already the active one.
        if (this.SecondsLeft <= 0d && !contractWindowIsOpen)
        {
            contractWindowIsOpen = true;
            SceneControl.Instance.mainUIController.HideContractProgress();

            if (WindowsController.Instance.activeWindowPrefab == default(Prefabs) ||
                WindowsController.Instance.activeWindowPrefab != Prefabs.WndContract)
            {
                WindowsController.EnqueueWindow(Prefabs.WndContract);
            }
        }
    }

    public static void OnPostLoad()
    {
        // After loading, progress is shown only for a contract with time left.
        if (DataCore.Instance.Contract != null)
        {
            if (DataCore.Instance.Contract.SecondsLeft > 0d)
            {
                SceneControl.Instance.mainUIController.ShowContractProgress();
            }
        }
    }
}
