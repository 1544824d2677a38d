namespace Core.Shared.Utilities.Generics
{
	/// <summary>
	/// One shared instance of T, standing for "none".
	/// </summary>
	public static class Empty<T> where T : new()
	{
		public static readonly T Instance = new T();
	}
}
