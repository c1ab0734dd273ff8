using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on UI that was raised to make room for the bottom banner; СhangePosition lowers every such
/// panel into the banner's place once ads are gone.
/// </summary>
public class RectTransformChanger : MonoBehaviour
{
	private static readonly List<RectTransformChanger> changers = new List<RectTransformChanger>();
	public float BannerHeight = 50;

	private void Awake()
	{
		changers.Add(this);
	}

	private void OnDestroy()
	{
		changers.Remove(this);
	}

	public static void СhangePosition()
	{
		foreach (var changer in changers) {
			changer.transform.localPosition += new Vector3(0, -changer.BannerHeight, 0);
			Debug.Log(changer.name + " moved to " + changer.transform.localPosition);
		}
	}
}
