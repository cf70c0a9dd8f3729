/*
 * Asks the player to confirm a save choice by retyping a four-digit code. SetData shows the save's
 * figures, draws a random code and wires the input field. Each text change greys the confirm
 * button until the input matches and updates the placeholder dots, while Update starts and stops a
 * blinking-dot coroutine as the input becomes active or inactive. Confirm or close then shuts the
 * window and reports true or false through onConfirm.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUIWndSocialLoadConfirm : GUIWindow
{
    public struct WindowParams {
        public SaveInfo saveInfo;
        public Action<bool> onConfirm;

        public WindowParams(SaveInfo saveInfo, Action<bool> onConfirm)
        {
            this.saveInfo = saveInfo;
            this.onConfirm = onConfirm;
        }
    }

    public tk2dTextMesh lblLevel;
    public tk2dTextMesh lblChangeTime;
    public tk2dTextMesh lblCoins;
    public tk2dTextMesh lblRubies;
    public tk2dTextMesh lblExpirience;
    public tk2dBaseSprite btnConfirm;
    public tk2dTextMesh lblCaptcha;
    public tk2dTextMesh lblCaptchaEnter;
    public GameObject[] dots;
    public tk2dBaseSprite inputBackground;

    private InputHelper captchaInput;
    private const int CAPTCHA_MAX_CHARS = 4;
    private string captchaValue = "0000";
    private Action<bool> onConfirm;
    private Coroutine dotWhenInput;

    public override string layer
    {
        get
        {
            return "messages";
        }
    }

    private void SetData(WindowParams parameters)
    {
        this.closingProhibited = true;
        onConfirm = parameters.onConfirm;
        Utilities.setText(lblLevel, parameters.saveInfo.playerLevel);
        Utilities.setText(lblCoins, parameters.saveInfo.coins);
        Utilities.setText(lblRubies, parameters.saveInfo.rubies);
        Utilities.setText(lblExpirience, parameters.saveInfo.expirience);
        Utilities.setText(lblChangeTime, Localize.GetLocalizedDateTimeString(parameters.saveInfo.lastChange));
        // ToString("D4") zero-pads, so 42 becomes "0042" and the code always has four digits.
        captchaValue = UnityEngine.Random.Range(0, 9999).ToString("D4");
        Utilities.setText(this.lblCaptcha, this.captchaValue);
        captchaInput = new InputHelper(lblCaptchaEnter, inputBackground, false);
        captchaInput.text = string.Empty;
        captchaInput.TextChanged += CaptchaInput_TextChanged;
        // Called once directly so the button and dots match the empty input before any typing.
        CaptchaInput_TextChanged();
    }

    private void Update()
    {
        captchaInput.Update();
        if (dotWhenInput == null && captchaInput.IsStarted)
            dotWhenInput = StartCoroutine(DotsWhenInput());
        else
            if (dotWhenInput != null && !captchaInput.IsStarted)
            {
                StopCoroutine(dotWhenInput);
                dotWhenInput = null;
            }
    }

    private void CaptchaInput_TextChanged()
    {
        // The button stays grey unless the typed text equals the code exactly.
        btnConfirm.blackAndWhite = !captchaInput.text.Equals(captchaValue);
        if (captchaInput.text.Length > CAPTCHA_MAX_CHARS)
            captchaInput.text = captchaInput.text.Substring(0, CAPTCHA_MAX_CHARS);
        // Dot i is shown while the text has at most i characters, so the dots mark unfilled
        // places: with "12" typed, dots 0 and 1 are hidden and dots 2 and 3 are shown.
        if (dots != null) for (int i = 0; i < dots.Length; i++)
                dots[i].SetActive(captchaInput.text.Length <= i);
    }

    private void StartInput()
    {
        captchaInput.Start();
    }

    private void OnBtnConfirm()
    {
        // A mismatched code does nothing; on a match the window is closed before onConfirm runs.
        if (captchaInput.text.Equals(captchaValue))
        {
            closingProhibited = false;
            CloseSelf();
            onConfirm.Fire(true);
        }
    }

    private void OnBtnClose()
    {
        closingProhibited = false;
        CloseSelf();
        onConfirm.Fire(false);
    }

    private IEnumerator DotsWhenInput()
    {
        while(true)
        {
            // Toggles the dot at the next free place every 0.33 seconds, which makes it blink.
            // Once four characters are typed no dot is touched, which also keeps the index in
            // range.
            yield return new WaitForSeconds(0.33f);
            if (captchaInput.text.Length < CAPTCHA_MAX_CHARS)
                dots[captchaInput.text.Length].SetActive(!dots[captchaInput.text.Length].activeSelf);
        }
    }
}
