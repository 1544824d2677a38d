/*
 * Describes one log entry as the viewer models hand it out: a fixed file index and time stamp, a
 * message changed only through AppendMessage, and settable fields.
 */
using System;

namespace Core.Shared.Interfaces.Log
{
	public interface ILogModel
	{
		bool     IsEmpty       { get; }
		int      FileNameIndex { get; }
		DateTime TimeStamp     { get; }
		string   Message       { get; }
		Severity Severity      { get; set; }
		int      ThreadId      { get; set; }
		Audience Audience      { get; set; }
		string   Originator    { get; set; }
		string   ClassName     { get; set; }

		void AppendMessage(string message, bool onNewLine);
	}

	public enum Severity
	{
		/// <summary>
		/// First member, so it is the default severity until a parser sets one.
		/// </summary>
		Unknown,
		Info,
		Warning,
		Error
	}

	public enum Audience
	{
		Privileged
	}
}
