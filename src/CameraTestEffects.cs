/*
 * Passes every image this camera renders through the assigned material as a full-screen effect.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraTestEffects : MonoBehaviour
{
    public Material mat;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }
}
