/*
 * Shared constant text; the tests expect Unknown as the originator of variant-2 lines.
 */
namespace Core.Shared.Utilities
{
	public static class Constants
	{
		public const string Unknown = "Unknown";
	}
}
