/*
 * Keeps tk2d sprite and text mesh output in step with color and scale changes, also while editing.
 * Sprite values are watched and trigger a rebuild; text values are pushed from the public fields
 * into the mesh.
 */
using UnityEngine;

[ExecuteInEditMode]
//To change scale and color realtime in editor
public class ComixColorA : MonoBehaviour {
	tk2dBaseSprite sprite;
	tk2dTextMesh textMesh;

	Color color = Color.white;
	Vector3 scale = Vector3.one;
	
	public Color textColor = Color.white;
	public Vector3 textScale = Vector3.one;
	
	void Start()
	{
		sprite = GetComponent<tk2dBaseSprite>();
		textMesh = GetComponent<tk2dTextMesh>();
		
		if (sprite != null){
			color = sprite.color;
			scale = sprite.scale;
		}
		
		if (textMesh != null){
			// The text mesh's values are copied into the public fields at start so the inspector
			// begins from what is shown.
			textColor = textMesh.color;
			textScale = textMesh.scale;
		}
		
	}

	void LateUpdate(){ //To avoid deformation.
		DoUpdate();
	}

	void DoUpdate () {
		if (sprite != null)
			if (sprite.color != color || sprite.scale != scale) {
				color = sprite.color;
				scale = sprite.scale;
				sprite.Build();
			}
		
		if (textMesh != null)
			if (textMesh.color != textColor || textMesh.scale != textScale) {
				textMesh.color = textColor;
				textMesh.scale = textScale;
				textMesh.Commit();
			}
	}
}
