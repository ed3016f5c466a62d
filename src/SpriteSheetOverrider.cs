using UnityEngine;
using System.IO;

public class SpriteSheetOverrider : MonoBehaviour {

    Texture2D t;
    string appDataPath;
    public string spriteSheetName;
    SpriteRenderer loadedRenderer;
    Sprite createdSprite;

	[Tooltip("If enabled, loads the spritesheet override upon Awake()")]
	public bool initializeOnAwake = false;

	void Awake()
	{
		if (initializeOnAwake) {
			Load ();
		}
	}


	/// <summary>
	/// Looks up the sprite sheet named spriteSheetName in the ResourceLoader
	/// Usually called via script. This is only ran 1 time / per load of spritsheet
	/// </summary>
   public void Load()
    {
        loadedRenderer = GetComponent<SpriteRenderer>();
        t = ResourceLoader.Instance.animSpriteSheets.Find(s => s.name == spriteSheetName);
    }

	/// <summary>
	/// Overrides the sprite per transform update based on a spritesheet previously loaded from ResourceLoader
	/// </summary>
    void LateUpdate()
    {
        if (t == null)
            return;

        t.filterMode = FilterMode.Point;

        Sprite previousSprite = createdSprite;
        createdSprite = Sprite.Create(t, loadedRenderer.sprite.rect, new Vector2(0.5f, 0.5f), 33);
        loadedRenderer.sprite = createdSprite;
        if (previousSprite != null)
            Destroy(previousSprite);
		loadedRenderer.sprite.name = this.name + "_sprite";
        loadedRenderer.material.mainTexture = t;
        loadedRenderer.material.shader = Shader.Find("Sprites/Diffuse");
    }

    void OnDestroy()
    {
        if (createdSprite != null)
            Destroy(createdSprite);
    }

}
