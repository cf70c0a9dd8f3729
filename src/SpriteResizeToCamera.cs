/*
 * Scales a sprite object so it covers the main orthographic camera's view, then centres it on the
 * camera while keeping its own z. If a tk2dABSwitcher is present, Start defers this work until the
 * switcher calls back.
 */
using UnityEngine;

public class SpriteResizeToCamera : MonoBehaviour
{

    public bool constrain = true;
    public bool fill = true;
    private float aspect;
    private float size;
    private tk2dBaseSprite sprite;
    public tk2dBaseSprite spriteForQualify;
    void Start()
    {
        tk2dABSwitcher qs = gameObject.GetComponent<tk2dABSwitcher>();
        if (qs != null)
        {
            qs.Wait(Apply);
        }
        else
        {
            Apply();
        }
    }
    private void Apply()
    {

        if (spriteForQualify == null)
            sprite = gameObject.GetComponent<tk2dBaseSprite>();
        else
        {
            sprite = spriteForQualify;
        }
        aspect = Camera.main.aspect;
        size = Camera.main.orthographicSize;

        Bounds bound = sprite.GetComponent<Renderer>().bounds;
        Vector3 spriteScale = Vector3.one;

        // Unless both constrain and fill are set, the scale falls back to one. Otherwise the
        // larger ratio covers both axes: size 5 with aspect 1.5 gives a 15 by 10 view, so 10 by 10
        // bounds scale by 1.5.
        if (constrain == true)
        {
            if (fill == true)
            {

                float sc = Mathf.Max(size * 2 / bound.size.y, (size * aspect * 2) / bound.size.x);
                spriteScale = new Vector3(sc, sc, 1f);
            }
        }
        gameObject.transform.localScale = spriteScale;

        gameObject.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, gameObject.transform.position.z);
    }
}
