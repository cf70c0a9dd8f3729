/*
 * Puts the assigned texture onto this object's mesh material when the component starts.
 */
using UnityEngine;

public class MovieTexturePlay : MonoBehaviour
{
    public Texture texture;

    void Start()
    {
        GetComponent<MeshRenderer>().material.mainTexture = texture;
    }
}
