/*
 * Appends error lines to a Log.err file in a per-user local application data folder, creating the
 * folder on first use. LogException formats an exception or plain message and passes it to
 * WriteLogEntry, which adds a timestamp and the message and appends the line. Shared static state
 * tracks whether the folder is ready and the last message logged. Every I/O failure is swallowed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Logging
{
	internal class Logger
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool EnsureLogDirectory()
		{
			// If setup throws, isInitialized stays false, so each later call retries creating the
			// folder.
			if (!Logger.isInitialized)
			{
				try
				{
					Logger.logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\TelriRo\\Revit2020";
					if (!Directory.Exists(Logger.logDirectory))
					{
						Directory.CreateDirectory(Logger.logDirectory);
					}
					Logger.isInitialized = true;
				}
				catch
				{
				}
			}
			return Logger.isInitialized;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ToBase64(string text)
		{
			// Encodes the UTF-8 bytes, so "hi" becomes "aGk=".
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteLogEntry(string message, string details)
		{
			if (EnsureLogDirectory())
			{
				try
				{
					// Nothing is written when details is null or empty, even if message is set.
					if (!string.IsNullOrEmpty(details))
					{
						FileInfo fileInfo = new FileInfo(Logger.logDirectory + "\\Log.err");
						using (FileStream fileStream = new FileStream(fileInfo.FullName, fileInfo.Exists ? FileMode.Append : FileMode.CreateNew, FileAccess.Write))
						{
							fileStream.Seek(0L, SeekOrigin.End);
							StreamWriter streamWriter = new StreamWriter(fileStream);
							streamWriter.WriteLine(string.Concat(new object[]
							{
								DateTime.Now,
								" - ",
								message,
								" - ",
								details
							}));
							streamWriter.Close();
						}
					}
				}
				catch
				{
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void LogException(string message, Exception exception)
		{
			if (!EnsureLogDirectory())
			{
				return;
			}
			// Only back-to-back repeats are suppressed: logging A, B, A writes three lines, while
			// A, A writes one.
			if (Logger.lastMessage != message)
			{
				try
				{
					string details = string.Empty;
					if (exception != null)
					{
						// The details text already holds the timestamp and message, so the written
						// line shows them twice.
						details = string.Concat(new object[]
						{
							DateTime.Now,
							" - ",
							message,
							" - ",
							exception.Message,
							" - ",
							exception.StackTrace
						});
					}
					else
					{
						details = DateTime.Now + " - " + message;
					}
					Logger.WriteLogEntry(message, details);
					// This is set after the write attempt, and WriteLogEntry swallows its own
					// failures, so a failed write still counts the message as logged.
					Logger.lastMessage = message;
				}
				catch
				{
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static Logger()
		{
			Logger.isInitialized = false;
			Logger.logDirectory = string.Empty;
			Logger.lastMessage = string.Empty;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Logger()
		{
		}

		private static bool isInitialized;

		private static string logDirectory;

		private static string lastMessage;
	}
}
