/*
 * Reads space-separated plain-text .log files and turns each line into a log model, recognising
 * two line layouts. IsFileCompatible screens a file by its first bytes and by parsing its first
 * line. DetectFileFormat picks the layout once per file from a split line and stores it in
 * PlainLogFileDetails. Parse and ParseForPreview then use that stored layout to find the thread
 * id, class, severity and message tokens. The per-file details object is the state shared across
 * these calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities;
using Core.Shared.Utilities.FileAndDisk;
using Core.Shared.Utilities.Generics;
using Core.Shared.Utilities.Log;
using JetBrains.Annotations;
using static Core.Shared.Interfaces.Log.Audience;
using static Core.Shared.Interfaces.Log.Severity;

namespace ObmeVel
{
	public sealed class RENDARIOPlainLoggingLogViewerModel : LogViewerModel<PlainLogFileDetails>
	{
		private const string LogDateFormat      = "yyyy-MM-dd";
		private const string LogTimeFormatVariant1 = "HH:mm:ss.fff";
		private const string LogTimeFormatVariant2 = "HH:mm:ss.ffffff";
		/// <summary>
		/// The date and time are joined with a comma, which matches how ParseTimeStamp joins the
		/// date and time tokens before parsing.
		/// </summary>
		private string       LogTimeStampFormatVariant1 => $"{LogDateFormat},{LogTimeFormatVariant1}";
		private string       LogTimeStampFormatVariant2 => $"{LogDateFormat},{LogTimeFormatVariant2}";

		/// <summary>
		/// Always empty, in line with CanReturnActiveFiles being false in the details passed to the
		/// base constructor.
		/// </summary>
		protected override ICollection<string> GetActiveLogFiles() => Array.Empty<string>();

		public RENDARIOPlainLoggingLogViewerModel([NotNull] IDisposeStack disposeStack, string parentId, [NotNull] CompositeCounter activeLogModelsCounter, int maxColumnSize, bool ignoreTimeZone) : base(disposeStack, parentId, new LogViewerModelDetails { Description = "RENDARIO text log reader (*.log)", SupportedExtension = ".log", CanReturnActiveFiles = false, LogMessageSplitCharacter = ' ', FileNamePrefixStopsAt = '.' }, activeLogModelsCounter, maxColumnSize, ignoreTimeZone) { }

		protected override bool IsFileCompatible(string fileName)
		{
			// The extension comparison ignores case, so ".LOG" also passes; any other extension is
			// rejected before the file is opened.
			if (!Path.GetExtension(fileName).CompareIgnoreCase(Details.SupportedExtension)) return false;

			try
			{
				using var stream            = IOUtils.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, TimeSpan.FromSeconds(5));
				using var streamReader      = new StreamReader(stream);
				var       possibleByteOrder = new byte [4];

				stream.Read(possibleByteOrder, 0, possibleByteOrder.Length);

				// A file is rejected if its first four bytes equal either fixed signature or are
				// all zero; a file shorter than four bytes leaves trailing zeros in the buffer.
				if (possibleByteOrder.ContentIsSameAs(new byte [] { 244, 87, 66, 95 }) || possibleByteOrder.ContentIsSameAs(new byte [] { 245, 87, 66, 95 }) || possibleByteOrder.ContentIsSameAs(new byte [4])) return false;

				// Rewinds the stream so the reader reads the first line from the start; the reader
				// has not buffered anything yet.
				stream.Seek(0, SeekOrigin.Begin);

				var line = streamReader.ReadLine() ?? string.Empty;

				var logModel = ParseLogLine(line, Empty<LogModel>.Instance, new PlainLogFileDetails());

				// A file is accepted only if the first line parses to a non-empty model with a
				// recognised severity; any exception in opening or parsing makes it incompatible.
				return !logModel.IsEmpty && logModel.Severity != Unknown;
			}
			catch (Exception) { return false; }
		}

		protected override bool DetectFileFormat(PlainLogFileDetails logFileDetails, IList<string> logLineSplit)
		{
			// A format stored by an earlier line is kept, so only the first usable line decides
			// the layout.
			if (logFileDetails.FileFormat != PlainLogFileFormat.Unknown) return true;

			if (logLineSplit.Count < 7) return false;

			// Variant1 has two bracketed tokens after the date and time. For example, "[12]" is
			// the thread id and "[Ns.Cls]" is the class, with the severity at index 4.
			if (logLineSplit [2].StartsWith("[") && logLineSplit [3].StartsWith("["))
			{
				logFileDetails.FileFormat     = PlainLogFileFormat.Variant1;
				logFileDetails.NumberOfFields = 7;
				return true;
			}

			if (logLineSplit [2].StartsWith("["))
			{
				var threadIdIndex = GetThreadIdIndex(PlainLogFileFormat.Variant2, logLineSplit);

				// Variant2 needs a token ending in "]" at index 4 or later, and at least two
				// tokens after it for the severity and message.
				if (threadIdIndex == -1 || threadIdIndex >= logLineSplit.Count - 2) return false;

				logFileDetails.FileFormat     = PlainLogFileFormat.Variant2;
				logFileDetails.NumberOfFields = 7;
				return true;
			}
			return false;
		}

		protected override ILogModel ParseForPreview(IList<string> logLineSplit, PlainLogFileDetails logFileDetails, Func<(int fileNameIndex, DateTime timeStamp), ILogModel> createLogModelFunc) => InternalParseForPreview(logLineSplit, logFileDetails, createLogModelFunc);

		protected override ILogModel Parse(IList<string> logLineSplit, PlainLogFileDetails logFileDetails, Func<(int fileNameIndex, DateTime timeStamp), ILogModel> createLogModelFunc) => InternalParse(logLineSplit, logFileDetails, createLogModelFunc);

		private ILogModel InternalParseForPreview(IList<string> lineSplit, PlainLogFileDetails logFileDetails, Func<(int fileNameIndex, DateTime timeStamp), ILogModel> createLogModelFunc)
		{
			try
			{
				var date      = lineSplit [0];
				// The fraction separator is changed from a comma to a dot to match the ".fff" or
				// ".ffffff" part of the parse formats.
				var time      = lineSplit [1].Replace(',', '.');
				var severity  = ParseSeverity(logFileDetails.FileFormat, lineSplit, GetSeverityIndex(logFileDetails.FileFormat, lineSplit));
				var logModel  = createLogModelFunc((logFileDetails.FileNameIndex, ParseTimeStamp(date, time, logFileDetails)));

				logModel.Severity = severity;

				return logModel;
			}
			catch (Exception) { return Empty<LogModel>.Instance; }
		}

		private ILogModel InternalParse(IList<string> lineSplit, PlainLogFileDetails logFileDetails, Func<(int fileNameIndex, DateTime timeStamp), ILogModel> createLogModelFunc)
		{
			try
			{
				var date                   = lineSplit [0];
				var time                   = lineSplit [1].Replace(',', '.');
				// In Variant2, -1 here makes the severity lookup throw, and the catch turns the
				// line into the empty model.
				var severityIndex          = GetSeverityIndex(logFileDetails.FileFormat, lineSplit);
				var severity               = ParseSeverity(logFileDetails.FileFormat, lineSplit, severityIndex);
				var message                = ParseMessage(logFileDetails.FileFormat, lineSplit, severityIndex);

				// Lines without message text yield the empty model instead of a model with no
				// message.
				if (string.IsNullOrEmpty(message)) return Empty<LogModel>.Instance;

				var (classAndMethodName, threadId) = ParseClassNameAndThreadId(logFileDetails.FileFormat, lineSplit);
				var (originator, className)        = ParseOriginator(logFileDetails.FileFormat, classAndMethodName);

				var logModel = createLogModelFunc((logFileDetails.FileNameIndex, ParseTimeStamp(date, time, logFileDetails)));

				logModel.ThreadId   = threadId;
				logModel.Audience   = Privileged;
				logModel.Severity   = severity;
				logModel.Originator = originator;
				logModel.ClassName  = className;

				logModel.AppendMessage(message, false);

				return logModel;
			}
			catch (Exception) { return Empty<LogModel>.Instance; }
		}

		private static int GetThreadIdIndex(PlainLogFileFormat format, IList<string> lineSplit)
		{
			if (format == PlainLogFileFormat.Variant1) return 2;

			// Variant2 takes the first token from index 4 onward that ends in "]".
			for (var i = 4; i < lineSplit.Count; i++)
			{
				if (lineSplit [i].EndsWith("]")) return i;
			}

			return -1;
		}

		private static int GetSeverityIndex(PlainLogFileFormat format, IList<string> lineSplit)
		{
			if (format == PlainLogFileFormat.Variant1) return 4;

			// Variant2 takes the first token from index 5 onward that is wrapped in angle
			// brackets.
			for (var i = 5; i < lineSplit.Count; i++)
			{
				if (lineSplit [i].StartsWith("<") && lineSplit [i].EndsWith(">")) return i;
			}

			return -1;
		}

		private static Severity ParseSeverity(PlainLogFileFormat format, IList<string> lineSplit, int severityIndex)
		{
			var charsToRemove = new [] { '<', '>' };
			var severity      = lineSplit [severityIndex].ToUpper();

			// Only Variant2 severities carry angle brackets. Variant1 uses the raw token at index
			// 4, so "info" and "INFO" both map to Info.
			if (format == PlainLogFileFormat.Variant2) severity = severity.Trim(charsToRemove);

			switch (severity)
			{
				case "INFO":    return Info;
				case "WARNING": return Warning;
				case "ERROR":   return Error;
				default:        return Unknown;
			}
		}

		private static (string className, int threadId) ParseClassNameAndThreadId(PlainLogFileFormat format, IList<string> lineSplit)
		{
			var charsToRemove = new [] { '[', ']' };
			var threadIdIndex = GetThreadIdIndex(format, lineSplit);

			if (format == PlainLogFileFormat.Variant1)
			{
				var className = lineSplit [3].Trim(charsToRemove);
				// The Variant1 thread id is decimal: "[12]" gives 12.
				int threadId  = int.Parse(lineSplit [threadIdIndex].Trim(charsToRemove));

				return (className, threadId);
			}
			else
			{
				// Takes the tokens from index 2 up to threadIdIndex - 2 and joins them with dots.
				// The token just before the thread id is left out. For example, with the thread id
				// at 5, tokens 2 and 3 become "A.B".
				string className = string.Join(".", lineSplit.Skip(2).Take(threadIdIndex - 3)).Trim(charsToRemove);
				// The Variant2 thread id is hexadecimal: "[1a]" gives 26.
				int threadId   = Convert.ToInt32(lineSplit [threadIdIndex].Trim(charsToRemove), 16);

				return (className, threadId);
			}
		}

		private static (string originator, string className) ParseOriginator(PlainLogFileFormat format, string className)
		{
			var originator = string.Empty;

			if (format == PlainLogFileFormat.Variant1)
			{
				string[] classNameSplit = className.Split('.');

				// Splits at the last dot: "Ns.Sub.Cls" gives originator "Ns.Sub" and class "Cls".
				// A name without a dot keeps an empty originator.
				if (classNameSplit.Length > 1)
				{
					originator = string.Join(".", classNameSplit.Take(classNameSplit.Length - 1));
					className  = classNameSplit.Last();
				}
			}
			else { originator = Constants.Unknown; }

			return (originator, className);
		}

		/// <summary>
		/// Variant1 skips the two tokens after the severity, so with the severity at 4 the message
		/// starts at index 7. Variant2 starts right after the severity.
		/// </summary>
		private static string ParseMessage(PlainLogFileFormat format, IEnumerable<string> lineSplit, int severityIndex) => string.Join(" ", lineSplit.Skip(format == PlainLogFileFormat.Variant1 ? severityIndex + 3 : severityIndex + 1));

		/// <summary>
		/// A Variant1 file parses three fractional digits; any other format, including Unknown,
		/// expects six. The parsed value is then passed to GetUniqueTimeStamp with the file
		/// details.
		/// </summary>
		private DateTime ParseTimeStamp(string date, string time, PlainLogFileDetails logFileDetails) => GetUniqueTimeStamp(logFileDetails, DateTime.ParseExact(date + "," + time, logFileDetails.FileFormat == PlainLogFileFormat.Variant1 ? LogTimeStampFormatVariant1 : LogTimeStampFormatVariant2, CultureInfo.InvariantCulture));
	}

	public sealed class PlainLogFileDetails : LogFileDetails
	{
		/// <summary>
		/// Defaults to Unknown, the first enum member, which DetectFileFormat treats as not yet
		/// detected.
		/// </summary>
		public PlainLogFileFormat FileFormat { get; set; }
	}

	public enum PlainLogFileFormat
	{
		Unknown,
		Variant1,
		Variant2
	}
}
