/*
 * Keeps a count per id; every read and write locks the dictionary, and an id never touched reads
 * as zero.
 */
using System.Collections.Generic;

namespace Core.Shared.Utilities
{
	/// <summary>
	/// Keeps one count for each id.
	/// </summary>
	public sealed class CompositeCounter
	{
		private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

		public void Increment(string id) => Add(id, 1);

		public void Decrement(string id) => Add(id, -1);

		public int Get(string id)
		{
			lock (counts) return counts.GetValueOrDefault(id);
		}

		private void Add(string id, int value)
		{
			// An unseen id starts at zero, so Decrement on it gives -1.
			lock (counts) counts [id] = counts.GetValueOrDefault(id) + value;
		}
	}
}
