/*
 * Moves an orthographic camera by touch: one finger pans, two fingers zoom by the first finger's
 * horizontal movement. prevPos holds the last screen position of touch 0 and is reset at each
 * Began phase.
 */
using UnityEngine;

public class TestCamera : MonoBehaviour {

    private Vector2 prevPos;
    void LateUpdate() {
        if (Input.touchCount == 1) {
            Touch t = Input.GetTouch(0);
            switch (t.phase) {
                case TouchPhase.Began:
                    prevPos = t.position;
                    break;
                case TouchPhase.Moved:
                    Vector3 currentTouch = gameObject.GetComponent<Camera>().ScreenToWorldPoint(prevPos);
                    Vector3 newTocuh = gameObject.GetComponent<Camera>().ScreenToWorldPoint(t.position);
                    // Both points use the camera's current pose, so moving by their difference
                    // keeps the world point under the finger; the Vector2 cast leaves the camera's
                    // Z unchanged.
                    Vector2 delta = currentTouch - newTocuh;
                    gameObject.transform.position = gameObject.transform.position + (Vector3)delta;
                    prevPos = t.position;
                    break;
            }
        } else if (Input.touchCount == 2) {
            Touch t = Input.GetTouch(0);
            switch (t.phase) {
                case TouchPhase.Began:
                    prevPos = t.position;
                    break;
                case TouchPhase.Moved:
                    // 50 pixels per unit: dragging 100 pixels left raises the size by 2 and zooms
                    // out. Results outside the open range 0 to 20 are ignored.
                    float delta = prevPos.x - t.position.x;
                    float newzoom = gameObject.GetComponent<Camera>().orthographicSize + delta/50.0f;
                    if(newzoom>0 && newzoom < 20)
                        gameObject.GetComponent<Camera>().orthographicSize = newzoom;
                    prevPos = t.position;
                    break;
            }
        }
    }
}
