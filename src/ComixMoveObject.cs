/*
 * Moves and spins an object in a straight line across the view, wrapping it to the opposite edge.
 * It waits idle until ComixShow's current frame equals frameNumber and the camera is still; after
 * each wrap it goes idle again if the frame has moved on.
 */
using UnityEngine;
using System;


public class ComixMoveObject : MonoBehaviour
{
	public int frameNumber;
	public float baseSpeed = 10;
	public float speedVariation = 5;
	public float baseRotationSpeed = 10;
	public float rotationSpeedVariation;
	public Vector2 direction;
	
	float speed;
	float rotationSpeed;
	
	Bounds bounds;
	bool idle;
	
	ComixShow comixShowScript;
	
	// Use this for initialization
	void Start ()
	{
		idle = true;
		comixShowScript = Camera.main.GetComponent<ComixShow>();
		InitMovement();	
		
	}
	
	void InitMovement()
	{
		// Bounds are captured once, so later size changes do not affect the wrap margins.
		bounds = transform.GetComponent<Renderer>().bounds;
		// Random.value lies in 0 to 1, so speed ranges over baseSpeed plus or minus half of
		// speedVariation: defaults 10 and 5 give 7.5 to 12.5.
		speed = baseSpeed + speedVariation * (UnityEngine.Random.value - 0.5f);
		rotationSpeed = baseRotationSpeed + rotationSpeedVariation * (UnityEngine.Random.value - 0.5f);
		// Normalizing makes speed alone set the distance per second; a zero direction leaves the
		// object only rotating.
		direction = direction.normalized;
	}

	void Update()
	{

		// Once cleared here, idle becomes true again only through checkFrame after a wrap.
		if (this.frameNumber == comixShowScript.currentFrame && !comixShowScript.isCameraMoving)
			idle = false;


		if (idle){
			return;		
		}
		// The screen's corners give the visible rectangle in world space, recomputed each frame as
		// the camera moves.
		Vector2 worldMin = (Vector2)Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
    	Vector2 worldMax = (Vector2)Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth,Camera.main.pixelHeight));

		transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);

		float newX = this.transform.position.x + direction.x * speed * Time.deltaTime;
		float newY = this.transform.position.y + direction.y * speed * Time.deltaTime;

		// The object must go a full bounds width past an edge before reappearing half a width
		// beyond the other: width 2 with edges at -5 and 5 wraps x below -7 to 6.
		if (newX < worldMin.x - bounds.size.x) {
			newX = worldMax.x + bounds.size.x / 2;
			checkFrame();
		}
		if (newX > worldMax.x + bounds.size.x) {
			newX = worldMin.x - bounds.size.x / 2;
			checkFrame();
		}
		if (newY < worldMin.y - bounds.size.y) {
			newY = worldMax.y + bounds.size.y / 2;
			checkFrame();
		}
		if (newY > worldMax.y + bounds.size.y) {
			newY = worldMin.y - bounds.size.y / 2;
			checkFrame();
		}
		
		transform.position = new Vector3(newX, newY, transform.position.z);
	}
	private void checkFrame()
	{
		if (this.frameNumber != Camera.main.GetComponent<ComixShow>().currentFrame)
			idle = true;
	}
}
