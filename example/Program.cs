using System;
using System.Linq;
using Core.Shared.Utilities;
using ObmeVel;

// Does the viewer's part: asks the model whether each file is a log that it reads, then prints its entries.
var preview      = args.Contains("--preview");
var disposeStack = new DisposeStack();
var model        = new RENDARIOPlainLoggingLogViewerModel(disposeStack, "example", new CompositeCounter(), 4096, true);

foreach (var fileName in args.Where(arg => arg != "--preview"))
{
	if (!model.IsCompatible(fileName))
	{
		Console.WriteLine($"{fileName}: not a log that this model reads");
		continue;
	}

	foreach (var logModel in model.Load(fileName, preview))
	{
		var timeStamp = logModel.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.ffffff");

		Console.WriteLine(preview ? $"{timeStamp} {logModel.Severity}" : $"{timeStamp} {logModel.Severity} {logModel.ThreadId} {logModel.Originator} {logModel.ClassName} {logModel.Message.Replace(Environment.NewLine, " | ")}");
	}
}

disposeStack.Dispose();
