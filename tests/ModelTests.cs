/*
 * Runs the RENDARIOPlainLoggingLogViewerModel on temporary files: which files it accepts, two line
 * layouts, preview, continuation lines, time-stamp order, message cutting and its counter. xUnit
 * creates an instance per test and calls Dispose after it, disposing the pushed models and
 * deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities;
using Xunit;

namespace ObmeVel.Tests
{
	public sealed class ModelTests : IDisposable
	{
		/// <summary>
		/// Variant 1: milliseconds after a comma, thread id in brackets, a dotted name whose last
		/// part becomes the class and the rest the originator, then an upper-case severity.
		/// </summary>
		private const string Variant1 = "2024-03-01 10:15:30,250 [42] [Acme.Billing.Invoice] WARNING Create - Invoice total is zero";
		/// <summary>
		/// Variant 2: six fraction digits, a bracket of words ending in a hex thread id, and a
		/// severity in angle brackets.
		/// </summary>
		private const string Variant2 = "2024-05-06 07:08:09,123456 [Core Data Worker 1f] <ERROR> Disk almost full";

		private readonly string           folder       = Directory.CreateTempSubdirectory().FullName;
		private readonly DisposeStack     disposeStack = new DisposeStack();
		private readonly CompositeCounter counter      = new CompositeCounter();

		public void Dispose()
		{
			disposeStack.Dispose();
			Directory.Delete(folder, true);
		}

		private RENDARIOPlainLoggingLogViewerModel Model(int maxColumnSize = 1000) => new RENDARIOPlainLoggingLogViewerModel(disposeStack, "viewer", counter, maxColumnSize, true);

		private string Write(string name, params string[] lines)
		{
			var fileName = Path.Combine(folder, name);
			File.WriteAllLines(fileName, lines);
			return fileName;
		}

		[Fact]
		public void RecognisesOnlyItsLogs()
		{
			var model = Model();

			Assert.True(model.IsCompatible(Write("v1.log", Variant1)));
			Assert.True(model.IsCompatible(Write("v2.LOG", Variant2)));
			Assert.False(model.IsCompatible(Write("v1.txt", Variant1)));
			// A first line that is not an entry is enough to refuse the file, even with a valid
			// line after it.
			Assert.False(model.IsCompatible(Write("plain.log", "just some text", Variant1)));
			// DEBUG is not a severity this model accepts.
			Assert.False(model.IsCompatible(Write("debug.log", Variant1.Replace("WARNING", "DEBUG"))));

			var zeros = Path.Combine(folder, "zeros.log");
			// Four zero bytes, a file that is not text.
			File.WriteAllBytes(zeros, new byte [4]);
			Assert.False(model.IsCompatible(zeros));
		}

		[Fact]
		public void ReadsVariant1()
		{
			// The second line gives no entry, so it joins the first entry's message on a new line.
			var entry = Assert.Single(Model().Load(Write("v1.log", Variant1, "   at Invoice.Create()"), false));

			Assert.Equal(new DateTime(2024, 3, 1, 10, 15, 30, 250), entry.TimeStamp);
			Assert.Equal(42, entry.ThreadId);
			Assert.Equal("Acme.Billing", entry.Originator);
			Assert.Equal("Invoice", entry.ClassName);
			Assert.Equal(Severity.Warning, entry.Severity);
			Assert.Equal($"Invoice total is zero{Environment.NewLine}   at Invoice.Create()", entry.Message);
		}

		[Fact]
		public void ReadsVariant2()
		{
			var entry = Assert.Single(Model().Load(Write("v2.log", Variant2), false));

			// ,123456 are microseconds: 123456 × 10 = 1234560 ticks.
			Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9).AddTicks(1234560), entry.TimeStamp);
			// The bracket's last word is read as hex: 1f is 31.
			Assert.Equal(0x1f, entry.ThreadId);
			Assert.Equal(Constants.Unknown, entry.Originator);
			Assert.Equal("Core.Data", entry.ClassName);
			Assert.Equal(Severity.Error, entry.Severity);
			Assert.Equal("Disk almost full", entry.Message);
		}

		[Fact]
		public void PreviewsTimeStampsAndSeverities()
		{
			// The third line gives no entry; in preview it is dropped rather than appended, so two
			// entries remain.
			var entries = Model().Load(Write("v2.log", Variant2, "2024-05-06 07:08:10,000001 [Net Worker 0a] <info> Lost", "more text"), true);

			Assert.Equal(new [] { Severity.Error, Severity.Info }, entries.Select(entry => entry.Severity));
			// ,000001 is one microsecond, which is 10 ticks.
			Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 10).AddTicks(10), entries [1].TimeStamp);
			// Preview fills only time stamp and severity: message stays empty, class name null and
			// thread id 0.
			Assert.All(entries, entry => Assert.True(entry.Message == string.Empty && entry.ClassName == null && entry.ThreadId == 0));
		}

		[Fact]
		public void CountsTheModelUntilTheStackIsDisposed()
		{
			var model = Model();

			Assert.Equal(1, counter.Get("viewer"));
			Assert.Empty(model.ActiveLogFiles);

			// Disposing the stack runs the model's Dispose, which decrements the count for its
			// parent id.
			disposeStack.Dispose();
			Assert.Equal(0, counter.Get("viewer"));
		}

		[Fact]
		public void KeepsEqualTimeStampsInFileOrder()
		{
			// Both lines carry the same time stamp, so the second is moved one tick later.
			var entries = Model().Load(Write("v1.log", Variant1, Variant1.Replace("[42]", "[43]")), false);

			Assert.Equal(new [] { 42, 43 }, entries.Select(entry => entry.ThreadId));
			Assert.Equal(entries [0].TimeStamp.AddTicks(1), entries [1].TimeStamp);
		}

		[Fact]
		public void RefusesAVariant2ThreadFieldWithoutTwoFieldsAfterIt()
		{
			// This line gives no entry and no earlier entry exists to take it, so the list is
			// empty.
			Assert.Empty(Model().Load(Write("v2.log", "2024-05-06 07:08:09,123456 [Core Data Worker x 1f] <ERROR>"), false));
		}

		[Fact]
		public void CutsTheMessageAtMaxColumnSize()
		{
			// maxColumnSize 7 keeps only the message's first seven characters.
			Assert.Equal("Invoice", Assert.Single(Model(7).Load(Write("v1.log", Variant1), false)).Message);
		}
	}
}
