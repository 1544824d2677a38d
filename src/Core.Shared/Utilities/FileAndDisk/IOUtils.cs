using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Core.Shared.Utilities.FileAndDisk
{
	public static class IOUtils
	{
		/// <summary>
		/// Opens the file, trying again while another process holds it locked, until the timeout has passed.
		/// </summary>
		public static FileStream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share, TimeSpan timeout)
		{
			var stopwatch = Stopwatch.StartNew();

			while (true)
			{
				try { return new FileStream(fileName, mode, access, share); }
				catch (IOException exception) when (exception is not FileNotFoundException && exception is not DirectoryNotFoundException && stopwatch.Elapsed < timeout)
				{
					Thread.Sleep(50);
				}
			}
		}
	}
}
