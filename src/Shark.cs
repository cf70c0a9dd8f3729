/*
 * Swims a sprite around its parent on a circle whose radius comes from its starting local x. Each
 * frame, a slow sine wave breathes the sprite's size by ±25% and the radius by ±15%, and larger
 * sizes make it circle more slowly.
 */
using UnityEngine;

public class Shark : MonoBehaviour
{
    public tk2dSpriteAnimator sprite;
    
    private Transform selfTransform;
    private float timeScale;
    private float scale;
    private float R;
    private float varR;
    private float angle;
    public float speed = 5f;

    private void Awake()
    {
        sprite.Sprite.isTile = true;
        selfTransform = transform;
        R = selfTransform.localPosition.x;
        angle = Random.value*360;
    }

    private void Update()
    {
        timeScale += Time.deltaTime/6;
        scale = 1 + Mathf.Sin(timeScale)*0.25f;
        // speed is in degrees per second and is converted to radians. Dividing by scale squared
        // slows the turn when the sprite is large: at scale 1.25 the sprite turns at 0.64 of its
        // base rate.
        angle += speed*Time.deltaTime/scale/scale/180*Mathf.PI;
        varR = R*(1+Mathf.Sin(timeScale)*0.15f);
        selfTransform.eulerAngles = new Vector3(0, 0, angle /Mathf.PI * 180);
        selfTransform.localPosition = new Vector3(varR * Mathf.Cos(angle),varR*Mathf.Sin(angle),0);
        // The current sign of each sprite scale axis is kept, so a mirrored sprite stays mirrored
        // while its size changes.
        sprite.Sprite.scale = new Vector3((sprite.Sprite.scale.x>0?1:-1)*scale, (sprite.Sprite.scale.y>0?1:-1)*scale, 1);
    }
}
