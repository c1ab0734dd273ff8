using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Shared.Engine.UI
{
	public class ViewController
	{
	}

	/// <summary>
	/// The stack of screens; a pop-up is pushed over the screen on top.
	/// </summary>
	public static class NavigationController
	{
		private static readonly Stack<ViewController> viewControllers = new Stack<ViewController>();

		public static ViewController TopViewController {
			get { return viewControllers.Count > 0 ? viewControllers.Peek() : null; }
		}

		public static void PushViewControllerPopUp(ViewController viewController)
		{
			viewControllers.Push(viewController);
			Debug.Log(viewController.GetType().Name + " shown");
		}

		public static void PopViewController()
		{
			Debug.Log(viewControllers.Pop().GetType().Name + " closed");
		}
	}
}
