using UnityEngine;

namespace Game.UI
{
	/// <summary>
	/// The cross promotion view; it holds banners only once cross promotion content is set up for it.
	/// </summary>
	public class SectionBanner : MonoBehaviour
	{
		public bool ContainsBanners;
	}
}
