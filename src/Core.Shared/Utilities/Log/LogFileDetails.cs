using System;

namespace Core.Shared.Utilities.Log
{
	/// <summary>
	/// What a model learns of one file while it reads it.
	/// </summary>
	public class LogFileDetails
	{
		public int      FileNameIndex  { get; set; }
		public int      NumberOfFields { get; set; }
		public DateTime LastTimeStamp  { get; set; }
	}
}
