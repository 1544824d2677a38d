/*
 * Concrete log entry created by the viewer models; the parameterless constructor serves
 * Empty<LogModel>, whose one shared instance marks "no entry" through IsEmpty. Its message grows
 * only by AppendMessage and is cut to maxColumnSize characters.
 */
using System;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities.Generics;

namespace Core.Shared.Utilities.Log
{
	public sealed class LogModel : ILogModel
	{
		private readonly int maxColumnSize;

		/// <summary>
		/// int.MaxValue as the limit means the shared empty instance never cuts its message.
		/// </summary>
		public LogModel() : this(0, DateTime.MinValue, int.MaxValue) { }

		public LogModel(int fileNameIndex, DateTime timeStamp, int maxColumnSize)
		{
			FileNameIndex      = fileNameIndex;
			TimeStamp          = timeStamp;
			this.maxColumnSize = maxColumnSize;
		}

		/// <summary>
		/// Only the shared instance is empty; a separately created new LogModel() is not.
		/// </summary>
		public bool     IsEmpty       => ReferenceEquals(this, Empty<LogModel>.Instance);
		public int      FileNameIndex { get; }
		public DateTime TimeStamp     { get; }
		public string   Message       { get; private set; } = string.Empty;
		public Severity Severity      { get; set; }
		public int      ThreadId      { get; set; }
		public Audience Audience      { get; set; }
		public string   Originator    { get; set; }
		public string   ClassName     { get; set; }

		public void AppendMessage(string message, bool onNewLine)
		{
			var text = onNewLine ? $"{Message}{Environment.NewLine}{message}" : Message + message;

			// The cut comes after joining: with maxColumnSize 7, appending "Invoice total is zero"
			// keeps "Invoice", and later appended lines are cut away again.
			Message = text.Length > maxColumnSize ? text.Substring(0, maxColumnSize) : text;
		}
	}
}
