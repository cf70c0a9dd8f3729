/*
 * Names the waveform shapes a flash effect can use: sine, square, saw and random variants.
 */
using UnityEngine;

public enum FlashType
{
	sine,
	modSine,
	square,
	squareRandom,
	backSaw,
	random,
}
