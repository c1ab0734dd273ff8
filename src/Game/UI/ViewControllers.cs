/*
 * View controllers for the navigation stack; the store's has a static update callback.
 */
using System;
using Assets.Scripts.Shared.Engine.UI;

namespace Game.UI
{
	public class LoadingOverlayViewController : ViewController
	{
	}

	public class StoreViewController : ViewController
	{
		public static Action UpdatePackageStateAction;
	}
}
