using Game.UI;
using UnityEngine;

/// <summary>
/// Loads the views made at run time. Their art is not here, so a prefab is a blank placeholder that
/// carries the view's script.
/// </summary>
public static class PrefabsManager
{
	public enum PREFABS_FEATURES
	{
		CROSS_PROMO_BANNER_VIEW
	}

	public static GameObject LoadPrefab(PREFABS_FEATURES feature)
	{
		var prefab = new GameObject(feature.ToString());
		prefab.AddComponent<SectionBanner>();
		return prefab;
	}
}
