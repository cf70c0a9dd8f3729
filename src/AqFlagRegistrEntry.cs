/*
 * Serializable record tying an isoCode to a shop sprite, with an offset defaulting to zero and a
 * scale defaulting to one.
 */
using UnityEngine;
using System;

[Serializable]
public class AqFlagRegistrEntry
{
    public string isoCode;
    public Sprite shopSprite;
    public Vector2 shopSpritePosition = Vector2.zero;
    public Vector2 shopSpriteScale = Vector2.one;
}
