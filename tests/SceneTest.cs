/*
 * Base for the scene tests: every test gets a scene rebuilt from a cleared device state.
 * Everything the scene writes to the console is captured in Log. Run executes commands and returns
 * only the log text they add, and Shown lists the banner types named in such text. Tests run one
 * at a time because the scene, console and store state are static and shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Shared.Engine.UI;
using Assets.Scripts.Shared.Socialization;
using DLC;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Quits the last test's scene, clears what the device keeps, builds the example host's scene afresh
/// and records what it logs.
/// </summary>
public abstract class SceneTest : IDisposable
{
	readonly TextWriter console = Console.Out;
	protected readonly StringWriter Log = new StringWriter();

	protected SceneTest()
	{
		// Quits the previous test's scene before device data is cleared, so nothing it tears down
		// writes into the new state.
		Application.Quit();
		PlayerPrefs.DeleteAll();
		// Pops every view left over, such as a loading overlay that a failed purchase leaves up.
		while (NavigationController.TopViewController != null) {
			NavigationController.PopViewController();
		}
		Content.SetActivePictureSet(null);
		// Each test starts online; tests that need offline behaviour switch this off themselves.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		ServerManager.Received.Clear();
		// Redirected before the build, so the messages logged while building the scene land in
		// Log.
		Console.SetOut(Log);
		Program.BuildScene();
	}

	protected string Run(params string[] commands)
	{
		// Marks where this call's output begins, so earlier log text is left out of the result.
		int start = Log.GetStringBuilder().Length;
		foreach (var command in commands) {
			Program.Run(command);
		}
		return Log.ToString().Substring(start);
	}

	protected static string[] Shown(string log)
	{
		// Collects the banner type from each matching line, in log order; the result is an empty
		// array when none show.
		return Regex.Matches(log, "CURRENT BANNER TO SHOW = (\\w+)").Select(match => match.Groups[1].Value).ToArray();
	}

	public void Dispose()
	{
		// Restores the console saved at construction, so output after the test is not captured.
		Console.SetOut(console);
	}
}
