/*
 * Turns a text mesh into an input field backed by the touch-screen keyboard. Start opens the
 * keyboard, brightens the background and starts a blinking cursor coroutine on the scene
 * controller. The owner must call Update each frame to read back the keyboard result. Stop dims
 * the background and ends the blink.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class InputHelper
{
	public InputHelper(tk2dTextMesh txtInput, tk2dBaseSprite background = null, bool needCursor = true)
	{
		this.txtInput = txtInput;
		this.background = background;

		if (background != null)
		{
			backgroundBaseColor = background.color;
			// An unselected background is the base colour scaled to 0.9 in each channel; Start
			// restores the full base colour.
			background.color = backgroundBaseColor * unselected;
		}

		this.needCursor = needCursor;
	}

	protected bool started = false;
	public bool IsStarted { get { return started; } }

	IEnumerator CursorOnOff()
	{
		while (started)
		{
			yield return new WaitForSeconds(0.33f);

			// Blinks by toggling a trailing bar every 0.33 seconds. The displayed text is rebuilt
			// from text each time, so the bar never enters the stored value.
			bool cursor = txtInput.text.Contains("|");
			Utilities.setText(txtInput, text + (cursor ? string.Empty : "|"));
		}

		cursorOnOff = null;
	}

	public string text
	{
		get
		{
			return mText;
		}

		set
		{
			mText = value;
			Utilities.setText(txtInput, value);

			// TextChanged fires only while editing is started.
			if (started && TextChanged != null)
			{
				TextChanged();
			}
		}
	}

	protected static Color unselected = new Color(0.9f, 0.9f, 0.9f);

	public void Start()
	{
		started = true;
		if (background != null)
		{
			background.color = backgroundBaseColor * Color.white;
		}

		keyboard = TouchScreenKeyboard.Open(mText, TouchScreenKeyboardType.Default, false, false);

		if (needCursor)
		{
			if (cursorOnOff == null)
			{
				cursorOnOff = SceneControl.Instance.StartCoroutine(CursorOnOff());
			}
		}
	}

	public void Stop()
	{
		started = false;
		if (background != null)
		{
			background.color = backgroundBaseColor * unselected;
		}

		if (cursorOnOff != null)
		{
			SceneControl.Instance.StopCoroutine(cursorOnOff);
			cursorOnOff = null;
		}
	}

	public void Update()
	{
		if (!started)
		{
			return;
		}

		if (keyboard != null)
		{
			// The keyboard is dropped after done or cancel, so its result is read only once; a
			// cancel keeps the previous text.
			if (keyboard.done || keyboard.wasCanceled)
			{
				if (keyboard.done)
				{
					text = keyboard.text;
				}

				keyboard = null;
			}
		}
	}

	tk2dTextMesh txtInput;
	tk2dBaseSprite background;
	Color backgroundBaseColor = Color.white;
	bool needCursor;

	TouchScreenKeyboard keyboard;

	string mText;
	Coroutine cursorOnOff;

	public delegate void ChangedHandler();
	public event ChangedHandler TextChanged;
}
