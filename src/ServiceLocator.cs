using System;
using System.Collections;
using DLC.Purchases;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// Sits on the scene's root: gives scripts that are no MonoBehaviour the root object and a way to run
/// coroutines, records the first run and starts the store.
/// </summary>
public class ServiceLocator : MonoBehaviour
{
	private static ServiceLocator instance;
	private static StoreEventHandler storeEventHandler;

	public static GameObject RootGameObject {
		get { return instance.gameObject; }
	}

	private void Awake()
	{
		instance = this;
		// Seconds since the epoch in local time, as WebBasedAdsServer counts retention from it.
		if (SettingsManager.GetInt("first_run") == 0) {
			var elapsedTime = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
			SettingsManager.SetInt("first_run", Mathf.FloorToInt((float) elapsedTime.TotalSeconds));
		}
		// The handler stays subscribed to the store for good, so only one is ever made.
		if (storeEventHandler == null) {
			storeEventHandler = new StoreEventHandler();
			SoomlaStore.Initialize(new GoodOldPuzzlesStore());
		}
	}

	public static Coroutine StartCoroutineFunc(IEnumerator routine)
	{
		return instance.StartCoroutine(routine);
	}
}
