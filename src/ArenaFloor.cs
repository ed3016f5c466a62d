/*
 * Fades the floor sprite in from fully transparent and, once HideFloor is called, fades it back
 * out and destroys the object.
 */
using UnityEngine;

public class ArenaFloor : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    private float fade;
    private float fadeDirection = 1;
    const float fadeSpeed = 2;

    public void HideFloor()
    {
        // Detaching from the parent lets the floor keep fading after the EndlessEncounter that
        // parented it destroys itself.
        transform.parent = SceneParent.InstanceTransform;
        fadeDirection = -1;
    }

    void Awake()
    {
        ApplyFade();
    }

    void Update()
    {
        // Clamping lets fade land on exactly 0, which the destroy check needs, and at speed 2 a
        // full fade takes 0.5 s.
        fade = Mathf.Clamp01(fade + fadeSpeed * fadeDirection * Time.deltaTime);
        ApplyFade();

        if (fadeDirection < 0 && fade == 0)
            Destroy(gameObject);
    }

    void ApplyFade()
    {
        Color color = spriteRenderer.color;
        color.a = fade;
        spriteRenderer.color = color;
    }

}
