using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Small helpers shared by the scripts: hierarchy searches, vector conversions, scene searches and
/// raycasts between two points.
/// </summary>
public static class CommonTools
{
	public static Color uiYellowColor = new Color(1f, 0.8f, 0.15f);

	/// <summary>
	/// Depth-first search of everything below the transform (inactive objects included) for an
	/// object with the given name; null when there is none.
	/// </summary>
	public static Transform FindInHierarchy(this Transform transform, string name)
	{
		for (int i = 0; i < transform.childCount; i++) {
			Transform child = transform.GetChild(i);
			if (child.name == name) {
				return child;
			}
			Transform found = FindInHierarchy(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The first T on the transform or anywhere below it, inactive objects included.
	/// </summary>
	public static T GetComponentInHierarchy<T>(this Transform transform) where T : Component
	{
		return transform.GetComponentInChildren<T>(true);
	}

	/// <summary>
	/// The first T anywhere below the transform, not on the transform itself; inactive objects
	/// included.
	/// </summary>
	public static T GetComponentInChildrenOnly<T>(this Transform transform) where T : Component
	{
		for (int i = 0; i < transform.childCount; i++) {
			T found = transform.GetChild(i).GetComponentInChildren<T>(true);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Walks up from the transform and returns the first T found on a parent or below it.
	/// </summary>
	public static T GetComponentInParentsOrTheirChildren<T>(Transform transform) where T : Component
	{
		for (Transform parent = transform; parent != null; parent = parent.parent) {
			T found = parent.GetComponentInChildren<T>(true);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Every T in the active scene (the current room), inactive ones too when asked. Objects kept
	/// with DontDestroyOnLoad and other loaded scenes are not searched.
	/// </summary>
	public static T[] FindObjectsOfTypeInScene<T>(bool includeInactive) where T : Component
	{
		List<T> found = new List<T>();
		foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) {
			found.AddRange(root.GetComponentsInChildren<T>(includeInactive));
		}
		return found.ToArray();
	}

	public static T FindObjectOfTypeInScene<T>() where T : Component
	{
		T[] found = FindObjectsOfTypeInScene<T>(false);
		return found.Length > 0 ? found[0] : null;
	}

	public static T[] FindObjectsOfTypeInactive<T>() where T : Component
	{
		return FindObjectsOfTypeInScene<T>(true);
	}

	public static Vector2 ToVector2(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static Vector3 ToVector3(this Vector2 v)
	{
		return new Vector3(v.x, v.y, 0f);
	}

	public static Vector3 MultiplyEachCoordinate(this Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	/// <summary>
	/// Rotates counter-clockwise by an angle in radians (the callers pass multiples of Mathf.PI).
	/// </summary>
	public static Vector2 Rotate(this Vector2 v, float angle)
	{
		float cos = Mathf.Cos(angle);
		float sin = Mathf.Sin(angle);
		return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
	}

	/// <summary>
	/// Unit vector of a direction; zero for NumDirections and None.
	/// </summary>
	public static Vector3 DirectionToVector3(this Direction direction)
	{
		switch (direction) {
			case Direction.Up:
				return new Vector3(0f, 1f, 0f);
			case Direction.Right:
				return new Vector3(1f, 0f, 0f);
			case Direction.Down:
				return new Vector3(0f, -1f, 0f);
			case Direction.Left:
				return new Vector3(-1f, 0f, 0f);
		}
		return new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// Casts a ray from one point to another over the distance between them. Vector3 points and a
	/// LayerMask convert implicitly.
	/// </summary>
	public static RaycastHit2D RaycastFromTo(Vector2 from, Vector2 to, int layerMask)
	{
		Vector2 difference = to - from;
		return Physics2D.Raycast(from, difference, difference.magnitude, layerMask);
	}

	public static bool HasParameter(Animator animator, string name)
	{
		foreach (AnimatorControllerParameter parameter in animator.parameters) {
			if (parameter.name == name) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads two numbers written with a dot as the decimal mark, whatever the machine's culture.
	/// </summary>
	public static Vector2 ParseVector2(string x, string y)
	{
		return new Vector2(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture));
	}

	public static void DestroyAllChildren(Transform transform)
	{
		for (int i = 0; i < transform.childCount; i++) {
			GameObject.Destroy(transform.GetChild(i).gameObject);
		}
	}
}
