// A stand-in for the Unity engine: cameras, renderers, sprites and colliders. Nothing is drawn;
// each keeps the values the scripts set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Component
	{
		public RenderTexture targetTexture;

		// The first active camera of the scene.
		public static Camera main
		{
			get { return Engine.ActiveComponents().OfType<Camera>().FirstOrDefault(); }
		}

		// The stand-in's screen has one pixel per world unit, its origin at the world's.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position;
		}
	}

	public class Renderer : Component
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public Sprite sprite;
		public int sortingOrder;
	}

	public class MeshRenderer : Renderer
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			floats = new Dictionary<string, float>(properties.floats);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.floats = new Dictionary<string, float>(floats);
		}
	}

	public class MaterialPropertyBlock
	{
		internal Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public float GetFloat(string name)
		{
			return floats.TryGetValue(name, out var value) ? value : 0;
		}
	}

	public class Sprite : Object
	{
	}

	public class RenderTexture : Object
	{
		// Frees the texture's GPU memory; the stand-in holds none.
		public void Release()
		{
		}
	}

	public class Material : Object
	{
		public RenderTexture mainTexture;
	}

	public class BoxCollider2D : Component
	{
		public Vector2 size = new Vector2(1, 1);
		public Vector2 offset;

		internal bool Contains(Vector2 point)
		{
			var centre = (Vector2)transform.position + offset;
			return System.Math.Abs(point.x - centre.x) <= size.x / 2 && System.Math.Abs(point.y - centre.y) <= size.y / 2;
		}
	}
}

namespace UnityEngine.UI
{
	public class Image : Component
	{
		public Sprite sprite;
	}
}
