/*
 * Settings a subclass hands its base model; the split character cuts each line into fields before
 * format detection.
 */
namespace Core.Shared.Utilities.Log
{
	public sealed class LogViewerModelDetails
	{
		public string Description              { get; set; }
		public string SupportedExtension       { get; set; }
		public bool   CanReturnActiveFiles     { get; set; }
		public char   LogMessageSplitCharacter { get; set; }
		public char   FileNamePrefixStopsAt    { get; set; }
	}
}
