// The short mark shown where a tap on the map hit nothing: it appears at the touch point and fades out.
using UnityEngine;

public class FreeClickSprite : MonoBehaviour
{
    public float lifeTime = 0.5f;

    float timeLeft;

    void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Activate(Vector3 worldPos)
    {
        transform.position = new Vector3(worldPos.x, worldPos.y, transform.position.z);
        timeLeft = lifeTime;
        gameObject.SetActive(true);
        Animation anim = GetComponent<Animation>();
        if (anim != null)
        {
            anim.Play();
        }
    }

    void Update()
    {
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}
