// Stand-in for the Unity engine's UnityEngine.UI graphics (Graphic, Text, Image, RawImage, Shadow, Mask, GridLayoutGroup), written for this build: see README.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Graphics hold their values; nothing is drawn.
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform => GetComponent<RectTransform>();
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
	}

	public class Image : MaskableGraphic
	{
		Sprite over;
		float fill = 1f;
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get => over != null ? over : sprite; set => over = value; }
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }

		public void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s != null && rectTransform != null) rectTransform.sizeDelta = s.rect.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public void SetNativeSize()
		{
			if (texture != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}

	public class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
	}

	public class Mask : UIBehaviour { }

	public class GridLayoutGroup : UIBehaviour { }
}
