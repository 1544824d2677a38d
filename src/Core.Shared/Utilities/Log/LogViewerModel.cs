using System;
using System.Collections.Generic;
using System.IO;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities.FileAndDisk;
using Core.Shared.Utilities.Generics;
using JetBrains.Annotations;

namespace Core.Shared.Utilities.Log
{
	/// <summary>
	/// The part of a log reader that the viewer calls; a subclass tells one kind of log file and parses its lines.
	/// </summary>
	public abstract class LogViewerModel<T> : IDisposable where T : LogFileDetails, new()
	{
		private readonly string           parentId;
		private readonly CompositeCounter activeLogModelsCounter;
		private readonly int              maxColumnSize;
		private readonly bool             ignoreTimeZone;

		protected LogViewerModel([NotNull] IDisposeStack disposeStack, string parentId, [NotNull] LogViewerModelDetails details, [NotNull] CompositeCounter activeLogModelsCounter, int maxColumnSize, bool ignoreTimeZone)
		{
			Details                     = details;
			this.parentId               = parentId;
			this.activeLogModelsCounter = activeLogModelsCounter;
			this.maxColumnSize          = maxColumnSize;
			this.ignoreTimeZone         = ignoreTimeZone;

			activeLogModelsCounter.Increment(parentId);
			disposeStack.Push(this);
		}

		public LogViewerModelDetails Details         { get; }
		public IList<string>         FileNames       { get; } = new List<string>();
		public ICollection<string>   ActiveLogFiles => GetActiveLogFiles();

		protected abstract ICollection<string> GetActiveLogFiles();

		protected abstract bool IsFileCompatible(string fileName);

		protected abstract bool DetectFileFormat(T logFileDetails, IList<string> logLineSplit);

		protected abstract ILogModel ParseForPreview(IList<string> logLineSplit, T logFileDetails, Func<(int fileNameIndex, DateTime timeStamp), ILogModel> createLogModelFunc);

		protected abstract ILogModel Parse(IList<string> logLineSplit, T logFileDetails, Func<(int fileNameIndex, DateTime timeStamp), ILogModel> createLogModelFunc);

		public bool IsCompatible(string fileName) => IsFileCompatible(fileName);

		/// <summary>
		/// Reads every entry of the file in file order; with preview, only time stamps and severities.
		/// </summary>
		public IList<ILogModel> Load(string fileName, bool preview)
		{
			using var stream         = IOUtils.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, TimeSpan.FromSeconds(5));
			using var streamReader   = new StreamReader(stream);
			var       logFileDetails = new T { FileNameIndex = FileNames.Count };
			var       logModels      = new List<ILogModel>();
			ILogModel lastLogModel   = Empty<LogModel>.Instance;

			FileNames.Add(fileName);

			for (var line = streamReader.ReadLine(); line != null; line = streamReader.ReadLine())
			{
				var logModel = ParseLogLine(line, lastLogModel, logFileDetails, preview);

				if (logModel != lastLogModel) logModels.Add(logModel);

				lastLogModel = logModel;
			}

			return logModels;
		}

		/// <summary>
		/// A line that gives no entry belongs to the message of the last entry, on a new line.
		/// </summary>
		protected ILogModel ParseLogLine(string line, ILogModel lastLogModel, T logFileDetails, bool preview = false)
		{
			var lineSplit = line.Split(Details.LogMessageSplitCharacter);
			var logModel  = !DetectFileFormat(logFileDetails, lineSplit) ? Empty<LogModel>.Instance : preview ? ParseForPreview(lineSplit, logFileDetails, CreateLogModel) : Parse(lineSplit, logFileDetails, CreateLogModel);

			if (!logModel.IsEmpty) return logModel;

			if (!lastLogModel.IsEmpty && !preview) lastLogModel.AppendMessage(line, true);

			return lastLogModel;
		}

		/// <summary>
		/// Keeps the entries of one file in file order: a time stamp not after the previous one becomes one tick after it.
		/// </summary>
		protected DateTime GetUniqueTimeStamp(T logFileDetails, DateTime timeStamp)
		{
			var localTimeStamp = ignoreTimeZone ? timeStamp : DateTime.SpecifyKind(timeStamp, DateTimeKind.Utc).ToLocalTime();

			if (localTimeStamp <= logFileDetails.LastTimeStamp) localTimeStamp = logFileDetails.LastTimeStamp.AddTicks(1);

			logFileDetails.LastTimeStamp = localTimeStamp;

			return localTimeStamp;
		}

		public void Dispose() => activeLogModelsCounter.Decrement(parentId);

		private ILogModel CreateLogModel((int fileNameIndex, DateTime timeStamp) values) => new LogModel(values.fileNameIndex, values.timeStamp, maxColumnSize);
	}
}
