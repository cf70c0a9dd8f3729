/*
 * Horizontal progress bar that resizes a sliced sprite from a normalized value and keeps that
 * value for Start.
 */
using System.Linq;
using UnityEngine;

public class GUIProgressBar : MonoBehaviour
{
    public float normalizedValue = 0.0f;
    public tk2dSlicedSprite progressBarHeart;
    public Vector2 minMaxSizes;

    void Start()
    {
        setValue(normalizedValue);
    }

    public void setProgressInt(tk2dTextMesh txtValue, int value, int maxValue)
    {
        Utilities.setProgressInt(this, txtValue, value, maxValue);
    }

    public void setValue(float n)
    {
        if (progressBarHeart != null)
        {
            // A value of zero or less hides the bar sprite completely.
            progressBarHeart.gameObject.SetActive(n > 0);
            if (progressBarHeart.gameObject.activeInHierarchy && progressBarHeart.inited &&
                progressBarHeart.Collection != null)
            {
                // The width is minMaxSizes.y times the value clamped to 0..1, but never below
                // minMaxSizes.x. With sizes (20, 200), 0.05 gives 20 and 0.5 gives 100.
                progressBarHeart.dimensions = new Vector2(Mathf.Max(minMaxSizes.x, minMaxSizes.y * Mathf.Clamp01(n)), progressBarHeart.dimensions.y);
            }
        }
        normalizedValue = n;
    }
}
