/*
 * Stretches a badge background horizontally to fit its count label, never below initialSize.
 */
using UnityEngine;

public class GUINewMarker : MonoBehaviour
{
    public tk2dSlicedSprite bg;
    public tk2dTextMesh lblCount;

    public float initialSize;

    void Start()
    {
    }

    public void SetData(string count)
    {
        float bgWidth = bg.GetComponent<Renderer>().bounds.size.x;

        Utilities.setText(lblCount, count);

        // This width is in sprite units: a background of 1, a label of 0.5 and a texel of 0.01
        // give (0.6 + 0.5) / 0.01 = 110.
        float  width = (bgWidth * 0.6f + lblCount.GetComponent<Renderer>().bounds.size.x) / bg.CurrentSprite.texelSize.x;

        if (width < initialSize)
            width = initialSize;

        bg.dimensions = new Vector2(width, bg.dimensions.y);
    }

    void Update()
    {
    }
}
