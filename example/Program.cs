// Example host: does the engine's part for the game's scripts. It builds the scene as a scene file would
// hold it, starts it in scene "menu", then runs each argument as one command, ticking a frame after each.
// What the scripts and the stand-ins log is its output.
using System;
using System.Collections.Generic;
using System.Reflection;
using Ads;
using AndroidSocial;
using DLC;
using DLC.Purchases;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utility.Random;

/// <summary>
/// Every command shares the engine's static state, so each one sees what the earlier commands left
/// behind.
/// </summary>
public static class Program
{
	/// <summary>
	/// Each frame moves the clock by this many seconds. A coroutine that yields WaitForSeconds(1)
	/// is therefore not resumed by these frames until about fifty have passed; the wait command
	/// moves time on in whole seconds.
	/// </summary>
	const float FRAME = 0.02f;

	public static void Main(string[] args)
	{
		// The scene is built before any command, so every Awake and Start has already run when the
		// first command starts.
		BuildScene();
		foreach (var command in args) {
			Run(command);
		}
	}

	public static void BuildScene()
	{
		SceneManager.LoadScene("menu");
		var root = new GameObject("Root");
		// Awake runs as each component is added. ServiceLocator therefore sets the root object,
		// the coroutine runner and the store before any later component wakes.
		root.AddComponent<ServiceLocator>();
		root.AddComponent<MusicPlayer>();
		new GameObject("AdsManager").AddComponent<AdsManager>();
		new GameObject("FlurryReporter").AddComponent<FlurryReporter>();
		new GameObject("BottomPanel").AddComponent<RectTransformChanger>();
		// This tick runs Start on every component added above.
		EngineLoop.Tick(FRAME);
	}

	public static void Run(string command)
	{
		Console.WriteLine("> " + command);
		string[] words = command.Split(' ');
		// Only the first word after the command is kept. A command with no second word passes
		// null, so wait then throws in int.Parse, and the catch below prints the error.
		string argument = words.Length > 1 ? words[1] : null;
		try {
			switch (words[0]) {
			case "banner": AdsManager.ShowBanner(); break;
			case "hide": AdsManager.HideBanner(); break;
			case "wait":
				// Each pass ticks one second: wait 3 resumes, after each of three seconds, the
				// coroutines that are due.
				for (int second = 0; second < int.Parse(argument); second++) {
					EngineLoop.Tick(1);
				}
				break;
			case "drop":
				// This is null when no source is active, and that null is still handed to the
				// manager.
				var shown = ShownBanner();
				Console.WriteLine("dropping " + (shown == null ? "nothing" : shown.AdsType.ToString()));
				AdsManager.RemoveBannerAndUpdateShowBanners(shown);
				break;
			case "dispose": AdsManager.DisposeBanners(); break;
			case "interstitial":
				AdsManager.RequestInterstital();
				Console.WriteLine("interstitial loaded: " + AdsManager.IsFullscreenLoaded());
				AdsManager.ShowInterstitial();
				break;
			case "reward":
				Console.WriteLine("rewarded video loaded: " + AdsManager.IsRewardedVideoLoaded());
				AdsManager.ShowRewardedVideo(rewarded => Console.WriteLine("rewarded: " + rewarded));
				break;
			case "buy":
				Console.WriteLine(argument + ": coin pack " + GoodOldPuzzlesStore.IsItemCurrencyPack(argument) + ", can purchase " + GoodOldPuzzlesStore.isItemCanPurchase(argument)
				                  + ", can restore " + GoodOldPuzzlesStore.isItemCanRestore(argument));
				StoreEventHandler.StartPurchase(argument);
				break;
			case "restore": RestorePurchasesService.RestorePurchases(); break;
			case "refresh": RestorePurchasesService.RefreshVirtualItems(); break;
			case "play":
				Content.SetActivePictureSet(argument);
				SceneManager.LoadScene("game");
				break;
			case "gp": Console.WriteLine("logged in to Google Play: " + GooglePlay.IsUserLoginedInGP()); break;
			case "event": FlurryReporter.Instance.LogEvent(argument, new Dictionary<string, string>()); break;
			case "quit": Application.Quit(); break;
			default: Console.WriteLine("unknown command"); break;
			}
		} catch (Exception exception) {
			// An exception is printed by its type and message, and the frame tick below still
			// runs.
			Console.WriteLine(exception.GetType().Name + ": " + exception.Message);
		}
		// The tick lets the Start calls and coroutines begun by the command run before the
		// balances below are read.
		EngineLoop.Tick(FRAME);
		if (words[0] == "buy" || words[0] == "restore") {
			Console.WriteLine("coins " + GoodOldPuzzlesStore.GetItemBalance(GoodOldPuzzlesStore.COIN_CURRENCY_ITEM_ID) + ", no ads " + GoodOldPuzzlesStore.IsNoAdsPurchased()
			                  + ", my images " + GoodOldPuzzlesStore.IsMyImagesPurchased() + ", any purchase " + GoodOldPuzzlesStore.isAnyProductPurchased());
		}
	}

	// The source on show, found in the manager's private list as the engine's inspector would.
	static IAdBannerController ShownBanner()
	{
		// The field is found by name. If no such field exists, field is null and GetValue throws,
		// which Run prints.
		var field = typeof(AdsManager).GetField("adsStorageList", BindingFlags.Instance | BindingFlags.NonPublic);
		// Find returns the first source whose isActive is true, or null when none is.
		return ((WeightedRandomList<IAdBannerController>) field.GetValue(AdsManager.Instance)).Find(source => source.isActive());
	}
}
