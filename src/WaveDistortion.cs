/*
 * Copies the rendered image through the assigned material, whose shader alone produces the effect.
 */
using UnityEngine;

public class WaveDistortion : MonoBehaviour {

    public Material mat;


    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }

}
