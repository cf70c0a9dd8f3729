/*
 * Animates a caustic overlay by cross-fading through textures on one renderer, with the current
 * texture in _MainTex and the next in _SecondTex. Update advances both indices every timeToFade
 * seconds, wrapping at the array end. It refreshes the two shader alphas at most about 60 times a
 * second, and they always sum to alpha.
 */
using UnityEngine;


public class causticV2 : MonoBehaviour 
{
	public GameObject frame;
	public Texture[] textures;
	public float tilesX;
	public float tilesY;

	public float timeToFade = 0.15f;
	
	private float timeStartFade;
	
	private float waitTime;
	private float waitFadeTime;
	
	private Renderer frameRenderer;
	
	private int map0;
	private int map1 = 1;
	private float blend;
	public float alpha = 0.1f;
	
	void Awake()
	{
		frameRenderer = frame.GetComponent<Renderer>();
		
		if(tilesX == 0 || tilesY == 0)
		{
			// With no tile counts set, the tiling is derived from a fixed area instead.
			FixSize(frame);
		}else
		{
			setCausticTextureScale(frame, tilesX, tilesY);
		}
		
		timeStartFade = Time.time;
	}
	
	void FixSize(GameObject go)
	{
		float width = 9240f;
		float height = 4560f;
		
		// This gives 9240*0.003125 = 28.875 by 4560*0.003125 = 14.25, and the offset centres the
		// quad on the parent origin.
		go.transform.localScale = new Vector3(width * 0.003125f, 1, height * 0.003125f);
		
		go.transform.localPosition = new Vector3(-width * 0.003125f/2, -height * 0.003125f/2, 0);
				
		float textureScale = 1.5f;
		float realScale = 2.0f;
		
		// For example, a 512-pixel texture tiles 9240/512/2/1.5 ≈ 6.02 times across.
		float scaleX = (1.0f * width) / textures[0].width / realScale / textureScale;
		float scaleY = (1.0f * height) / textures[0].height / realScale;
				
		setCausticTextureScale(go, scaleX, scaleY);
	}
	
	void setCausticTextureScale(GameObject go, float x, float y)
	{
		go.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(x, y));
		go.GetComponent<Renderer>().material.SetTextureScale("_SecondTex", new Vector2(x, y));
	}
	
	void updateTilesBlend()
	{
		// blend runs from 0 to 1 over timeToFade after each advance, moving weight from the first
		// texture to the second.
		blend = (Time.time - timeStartFade) / timeToFade;

		frameRenderer.material.SetFloat("_Alpha1", (1-blend) * alpha);
		frameRenderer.material.SetFloat("_Alpha2", blend * alpha);
	}
	
	void updateTilesId()
	{
		frameRenderer.material.SetTexture("_MainTex", textures[map0]);
		frameRenderer.material.SetTexture("_SecondTex", textures[map1]);
	}
	
	void Update()
	{
		waitFadeTime -= Time.deltaTime;
		
		// waitFadeTime starts at 0, so the first Update advances the indices at once.
		if(waitFadeTime < 0)
		{
			map0++;
			map1++;
			
			if(map0 >= textures.Length)
			{
				map0 = 0;	
			}
			
			if(map1 >= textures.Length)
			{
				map1 = 0;	
			}
			
			timeStartFade = Time.time;
			
			updateTilesId();
			
			waitTime = 0;
			waitFadeTime = timeToFade;
		}
		
		waitTime -= Time.deltaTime;
		
		if(waitTime < 0)
		{
			updateTilesBlend();
			
			waitTime = 1.0f/60;
		}
	}
}
