// Stand-in for the Unity engine's Graphics and GL (scripting API), written for this build: see README.
using System.Collections.Generic;

namespace UnityEngine
{
	// Draws into the pixels of RenderTexture.active (nothing is shown on a screen).
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			if (source == null || dest == null || source.width == 0 || source.height == 0) return;
			for (int y = 0; y < dest.height; y++)
				for (int x = 0; x < dest.width; x++)
					dest.Put(x, y, source.At(x * source.width / dest.width, y * source.height / dest.height));
		}

		public static void DrawTexture(Rect screenRect, Texture texture)
		{
			RenderTexture dst = RenderTexture.active;
			if (dst == null || texture == null || texture.width == 0 || texture.height == 0) return;
			float l = 0, r = dst.width, b = 0, t = dst.height;
			if (GL.matrix.HasValue) { Vector4 m = GL.matrix.Value; l = m.x; r = m.y; b = m.z; t = m.w; }
			float cx0 = (screenRect.x - l) / (r - l) * dst.width, cx1 = (screenRect.xMax - l) / (r - l) * dst.width;
			float ry0 = (screenRect.y - b) / (t - b) * dst.height, ry1 = (screenRect.yMax - b) / (t - b) * dst.height;
			float x0 = Mathf.Min(cx0, cx1), x1 = Mathf.Max(cx0, cx1), y0 = Mathf.Min(ry0, ry1), y1 = Mathf.Max(ry0, ry1);
			for (int y = Mathf.Max(0, Mathf.RoundToInt(y0)); y < Mathf.Min(dst.height, Mathf.RoundToInt(y1)); y++)
				for (int x = Mathf.Max(0, Mathf.RoundToInt(x0)); x < Mathf.Min(dst.width, Mathf.RoundToInt(x1)); x++)
				{
					Color s = texture.At((int)((x + 0.5f - x0) / (x1 - x0) * texture.width), (int)((y + 0.5f - y0) / (y1 - y0) * texture.height));
					Color d = dst.At(x, y);
					float a = s.a + d.a * (1f - s.a);
					dst.Put(x, y, a <= 0f ? Color.clear : new Color((s.r * s.a + d.r * d.a * (1f - s.a)) / a, (s.g * s.a + d.g * d.a * (1f - s.a)) / a, (s.b * s.a + d.b * d.a * (1f - s.a)) / a, a));
				}
		}
	}

	public static class GL
	{
		// Pixel matrix as (left, right, bottom, top); none loaded means the target's own pixel coordinates.
		internal static Vector4? matrix;
		static readonly Stack<Vector4?> stack = new Stack<Vector4?>();

		public static void PushMatrix() => stack.Push(matrix);
		public static void PopMatrix() => matrix = stack.Count > 0 ? stack.Pop() : null;
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) => matrix = new Vector4(left, right, bottom, top);
	}
}
