// A stand-in for the Unity engine: objects, components and the scene's hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		// A destroyed object is false and equals null, as in the engine.
		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			if(!a || !b) return !a && !b;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return o is Object other && this == other;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static GameObject Instantiate(GameObject original, Transform parent = null)
		{
			var copy = Clone(original, parent);
			copy.name = original.name + "(Clone)";
			Engine.Wake(copy);
			return copy;
		}

		static GameObject Clone(GameObject original, Transform parent)
		{
			var copy = new GameObject(original.name);
			copy.activeSelf = original.activeSelf;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localScale = original.transform.localScale;
			if(parent != null) copy.transform.SetParent(parent);

			foreach(var c in original.components.Skip(1))
			{
				// MemberwiseClone makes a shallow copy, so a copied field that points at the
				// prefab or one of its children still points there. Unity's Instantiate redirects
				// such references to the matching objects in the copy.
				var k = (Component)c.MemberwiseClone();
				k.gameObject = copy;
				k.awoken = k.started = k.destroyed = false;
				copy.components.Add(k);
			}
			foreach(var child in original.transform.children)
			{
				Clone(child.gameObject, copy.transform);
			}
			return copy;
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.ActiveComponents().Where(type.IsInstanceOfType).ToArray();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			go.keepOnLoad = true;
		}
	}

	public class ScriptableObject : Object
	{
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;

		public bool activeSelf { get; internal set; } = true;

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			Engine.objects.Add(this);
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		internal bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public T AddComponent<T>() where T : Component
		{
			var c = (T)Activator.CreateInstance(typeof(T));
			c.gameObject = this;
			components.Add(c);
			Engine.Wake(this);
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		// Its own components first, then its active children's.
		public T[] GetComponentsInChildren<T>()
		{
			if(!activeInHierarchy) return new T[0];
			return components.OfType<T>()
				.Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>()))
				.ToArray();
		}

		// An object that becomes active gets Awake on the components that had none yet.
		public void SetActive(bool value)
		{
			activeSelf = value;
			Engine.Wake(this);
		}
	}

	public class Component : Object
	{
		internal bool awoken, started;

		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObject.GetComponentsInChildren<T>();
		}
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine)
		{
			Engine.StartCoroutine(this, routine);
		}
	}

	public sealed class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get; private set; }

		public Vector3 position
		{
			// Only the positions add up along the chain. Unity's world position also applies each
			// parent's scale and rotation.
			get { return parent == null ? localPosition : parent.position + localPosition; }
		}

		public void SetParent(Transform newParent)
		{
			// Unity's one-argument SetParent keeps the world position and recomputes
			// localPosition. This stub keeps localPosition, so the world position moves with the
			// new parent.
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}
	}
}
