using System;
using System.Collections.Generic;

namespace Utility.Random
{
	public interface IHaveWeight
	{
		double Weight { get; }
	}

	/// <summary>
	/// A list whose GetRandom picks an item with a chance in proportion to its weight; an item of weight 0
	/// or less is never picked, and an empty list or one whose weights are all 0 gives null.
	/// </summary>
	public class WeightedRandomList<T> : List<T> where T : IHaveWeight
	{
		private static readonly System.Random random = new System.Random();

		public T GetRandom()
		{
			// Each weight is read once, since reading one may have side effects.
			var weights = ConvertAll(item => Math.Max(item.Weight, 0));
			double total = 0, reached = 0;
			weights.ForEach(weight => total += weight);
			double pick = random.NextDouble() * total;
			for (int i = 0; i < Count; i++) {
				reached += weights[i];
				if (weights[i] > 0 && pick < reached) {
					return this[i];
				}
			}
			return default;
		}
	}
}
