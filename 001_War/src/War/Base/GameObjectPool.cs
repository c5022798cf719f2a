using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace War.Base
{
	public enum PoolType
	{
		Particle,
	}

	public static class CachedGameObjectPool
	{
		public const int Cached_Type_Character = 1;
	}

	/// <summary>
	/// Reuses GameObjects: instances of a prefab, and instances of a named resource kept in a cache
	/// of their type. Free objects wait inactive under a hidden pool object.
	/// </summary>
	public static class GameObjectPool
	{
		private class PoolRoot : MonoBehaviour
		{
		}

		private static PoolRoot root;
		private static readonly Dictionary<object, Stack<GameObject>> free = new Dictionary<object, Stack<GameObject>>();
		private static readonly Dictionary<GameObject, object> keys = new Dictionary<GameObject, object>();

		private static PoolRoot Root
		{
			get
			{
				if (root == null)
				{
					root = new GameObject("GameObjectPool").AddComponent<PoolRoot>();
				}
				return root;
			}
		}

		/// <summary>
		/// A free instance of the prefab, or a new one.
		/// </summary>
		public static GameObject GetPrefabPoolGameObject(GameObject prefab)
		{
			return Take(prefab) ?? Make(prefab, prefab);
		}

		public static void ReleasePrefabPoolGameObject(PoolType type, GameObject go)
		{
			Release(go);
		}

		/// <summary>
		/// Calls back on a later frame (at once when sync) with an instance of the resource from the
		/// type's cache, or newly loaded; null when the resource is not found.
		/// </summary>
		public static void GetAsyncWithCache(int type, string res, Transform parent, Action<GameObject> callback, bool sync)
		{
			if (sync)
			{
				callback(GetWithCache(type, res, parent));
			}
			else
			{
				Root.StartCoroutine(GetLater(type, res, parent, callback));
			}
		}

		public static void ReleaseWithCache(int type, GameObject go)
		{
			Release(go);
		}

		private static IEnumerator GetLater(int type, string res, Transform parent, Action<GameObject> callback)
		{
			yield return null;
			callback(GetWithCache(type, res, parent));
		}

		private static GameObject GetWithCache(int type, string res, Transform parent)
		{
			string key = type + ":" + res;
			GameObject go = Take(key);
			if (go == null)
			{
				GameObject prefab = Resources.Load<GameObject>(res);
				go = prefab ? Make(prefab, key) : null;
			}
			if (go && parent)
			{
				go.transform.SetParent(parent, false);
			}
			return go;
		}

		private static GameObject Take(object key)
		{
			Stack<GameObject> stack;
			if (free.TryGetValue(key, out stack))
			{
				while (stack.Count > 0)
				{
					GameObject go = stack.Pop();
					if (go)
					{
						go.SetActive(true);
						return go;
					}
				}
			}
			return null;
		}

		private static GameObject Make(GameObject prefab, object key)
		{
			GameObject go = Object.Instantiate(prefab, Root.transform);
			go.SetActive(true);
			keys[go] = key;
			return go;
		}

		/// <summary>
		/// An object the pool did not make is destroyed.
		/// </summary>
		private static void Release(GameObject go)
		{
			object key;
			if (!keys.TryGetValue(go, out key))
			{
				Object.Destroy(go);
				return;
			}
			go.SetActive(false);
			go.transform.SetParent(Root.transform, false);
			Stack<GameObject> stack;
			if (!free.TryGetValue(key, out stack))
			{
				free[key] = stack = new Stack<GameObject>();
			}
			stack.Push(go);
		}
	}
}
