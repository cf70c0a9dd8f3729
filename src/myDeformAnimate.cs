using UnityEngine;

/// <summary>
/// Builds a flat grid mesh of unshared vertices, six per cell, and bends every row but the top one
/// sideways over time.
/// </summary>
public class myDeformAnimate : MonoBehaviour {
    Mesh jMesh;
    Vector3[] vertices;
    public float width = 300.0f;
    public float height = 600.0f;
    public int widthSegs = 1;
    public int heightSegs = 2;
    float stepX, stepY;
    // Use this for initialization
    void Start() {
        //sets size of each line segment
        stepX = width * (1.0f / 320.0f) / widthSegs;
        // Sizes are scaled by 1/320, so the default 300 by 600 with 1 by 2 segments gives cells
        // about 0.94 by 0.94 units.
        stepY = height * (1.0f / 320.0f) / heightSegs;
        //creates a new mesh
        jMesh = new Mesh();
        //attaches the new mesh to the meshfilter, so we can see it
        GetComponent<MeshFilter>().mesh = jMesh;
        //defines the points to be used to create the new mesh
        vertices = new Vector3[widthSegs * heightSegs * 2 * 3];
        //texture coords is probably not important for this trick, but shouldn't hurt to include then
        Vector2[] uvs = new Vector2[widthSegs * heightSegs * 2 * 3];
        //normals of the triangles, all facing the camera
        Vector3[] normals = new Vector3[widthSegs * heightSegs * 2 * 3];
        //These could hold velocity or some other attribute of the triangles or quad about to be created
        Color[] colors = new Color[widthSegs * heightSegs * 2 * 3];

        //This is the indices into the array, should just be a list of natural numbers
        int[] triangles = new int[widthSegs * heightSegs * 2 * 3];
        //Creates 2 triangles to make a square (that's how meshes are made)
        for (int y = 0; y < heightSegs; y++)
            for (int x = 0; x < widthSegs; x++) {

                // Each cell owns six consecutive slots; cell (x=1, y=2) with widthSegs 3 starts at
                // (2*3+1)*6 = 42.
                int start = (y * widthSegs + x) * 6;

                float xPos = x;
                float yPos = y;

                //Triangle 1
                vertices[start] = new Vector3(xPos * stepX, yPos * stepY, 0);
                vertices[start + 1] = new Vector3(xPos * stepX, (yPos + 1) * stepY, 0);
                vertices[start + 2] = new Vector3((xPos + 1) * stepX, (yPos) * stepY, 0);
                //Triangle 2
                vertices[start + 3] = new Vector3((xPos + 1) * stepX, (yPos) * stepY, 0);
                vertices[start + 4] = new Vector3((xPos) * stepX, (yPos + 1) * stepY, 0);
                vertices[start + 5] = new Vector3((xPos + 1) * stepX, (yPos + 1) * stepY, 0);
                //Then generate indices, normals, and colors through some quick loops
                for (int i = 0; i < 6; i++) {
                    // Vertices are never shared, so the index list is just 0..n-1 and each
                    // triangle can move independently.
                    triangles[start + i] = start + i;
                    normals[start + i] = new Vector3(0, 0, -1);
                    colors[start + i] = new Color(1f, 1f, 1f, 1f);
                }
                uvs[start] = new Vector2(xPos / widthSegs, yPos / heightSegs); //this uv assignment is arbitrary, made for a displacement on the pole 
                uvs[start + 1] = new Vector2((xPos) / widthSegs, (yPos + 1) / heightSegs);
                uvs[start + 2] = new Vector2((xPos + 1) / widthSegs, (yPos) / heightSegs);
                uvs[start + 3] = new Vector2((xPos + 1) / widthSegs, yPos / heightSegs);
                uvs[start + 4] = new Vector2((xPos) / widthSegs, (yPos + 1) / heightSegs);
                uvs[start + 5] = new Vector2((xPos + 1) / widthSegs, (yPos + 1) / heightSegs);

            }
        //Pass the mesh data to the mesh
        jMesh.vertices = vertices;
        // Vertices must be assigned before triangles, or Unity rejects indices past the current
        // vertex count.
        jMesh.triangles = triangles;
        jMesh.normals = normals;
        jMesh.colors = colors;
        jMesh.uv = uvs;
    }
    /// <summary>
    /// Only vertex positions are rewritten each frame; counts stay the same so the triangle list
    /// remains valid.
    /// </summary>
    void Update() {
        //get the mesh data so we can edit it
        vertices = jMesh.vertices;
        //Loop through the mesh vertices, 
        //doing whatever operations you want on them
        //it is up to you to calculate how many triangles are in a row, so we know when we have integer values, and when we have fractional parts (middle points)
        //heightSegs - 1, because we cant displace the base.
        for (int y = 0; y < heightSegs - 1; y++) {
            for (int x = 0; x < widthSegs; x++) {
                int start = (y * widthSegs + x) * 6;

                // Sway amplitude is 10/320 units, about 0.031, oscillating with a period of 2*pi
                // seconds.
                float addX = Mathf.Sin(Time.time) * ((1.0f / 320.0f)) * 10.0f;
                                                                              //magic is that we assign the additional x position to the usually undisplaced vertex index
                                                                              // fractXY     =     mathematically recreating a S bending curve depending on the height of the triangle based on the index.
                                                                              //             *     sinus dependent on index
                                                                              //             *     the amount that we want to monitor the bending 

                float fractX = addX * (1 - ((float)(y) / (float)(heightSegs - 1))) * Mathf.Sin(y);
                // The bend falls linearly to zero at row heightSegs-1 and is further shaped by sin
                // of the row index, so row 0 is never displaced since sin(0) is 0. With heightSegs
                // 1 the loop does not run at all.
                float fractX2 = addX * (1 - ((float)(y + 1) / (float)(heightSegs - 1))) * Mathf.Sin(y + 1);

                vertices[start] = new Vector3(x * stepX + fractX, y * stepY, 0);
                // Upper-edge vertices use fractX2 and lower-edge vertices use fractX, so a row's
                // top edge matches the bottom of the row above it.
                vertices[start + 1] = new Vector3(x * stepX + fractX2, (y + 1) * stepY, 0);
                vertices[start + 2] = new Vector3((x + 1) * stepX + fractX, y * stepY, 0);
                //Triangle 2
                vertices[start + 3] = new Vector3((x + 1) * stepX + fractX, y * stepY, 0);
                vertices[start + 4] = new Vector3(x * stepX + fractX2, (y + 1) * stepY, 0);
                vertices[start + 5] = new Vector3((x + 1) * stepX + fractX2, (y + 1) * stepY, 0);

            }
        }

        //pass the mesh data back to the mesh
        jMesh.vertices = vertices;

    }
}
