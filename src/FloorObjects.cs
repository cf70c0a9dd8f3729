using UnityEngine;

public class FloorObjects : MonoBehaviour {
	public GameObject floorTile;
	public float alpha = 1.0f;

	/// <summary>
	/// Sizes the floor to the field and repeats the texture instead of stretching it.
	/// </summary>
	private void Awake() {
		// tiles * tile size
		float width = 9240f;
		float height = 4560f;

		// set scale
		floorTile.transform.localScale = new Vector3(width * 0.003125f, 1.0f, height * 0.003125f);
		// set position
		floorTile.transform.position = new Vector3(-width * 0.003125f / 2.0f, -height * 0.003125f / 2.0f, floorTile.transform.position.z);

		// set texture scale for repeating
		float tileWidth = width / floorTile.GetComponent<Renderer>().material.mainTexture.width;
		float tileHeight = height / floorTile.GetComponent<Renderer>().material.mainTexture.height;
		floorTile.GetComponent<Renderer>().material.mainTextureScale = new Vector2(tileWidth, tileHeight);

		// update once on first frame
		enabled = false;
	}

	public void FixScale() {
	}

	public void FixPosition() {
	}
}
