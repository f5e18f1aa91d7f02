/*
 * Passes this object's screen position to a material, then copies the rendered image through that
 * material.
 */
using UnityEngine;

public class Shockwave : MonoBehaviour {

    public Material mat;


    void OnRenderObject()
    {
        Vector2 center = Camera.main.WorldToScreenPoint(transform.position);
        // Dividing pixels by screen size gives 0–1 coordinates, e.g. x 960 of 1920 becomes 0.5.
        center.x /= Camera.main.pixelWidth;
        center.y /= Camera.main.pixelHeight;
        mat.SetVector("_CenterUV", center);
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }

}
