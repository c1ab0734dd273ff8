// Stand-in for NGUITools of the NGUI library, which cannot be had here: it puts a copy of a prefab under a
// parent and destroys objects.
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var child = Object.Instantiate(prefab);
		child.transform.parent = parent.transform;
		return child;
	}

	public static void Destroy(Object obj)
	{
		Debug.Log("NGUITools.Destroy " + obj.name);
		Object.Destroy(obj);
	}
}
