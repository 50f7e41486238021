/*
 * These xUnit tests exercise the static Log class through Run. Run clears the target file, enables
 * logging, calls CreateLog, runs the test's writes, reads the file back and cleans up. STAMP and
 * HEADER are regex patterns for the timestamp and the header block the file must hold. Log's state
 * is static, so each test sets LogEnable before it writes.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
namespace EvvaVel
{
	public class LogTests
	{
		//--- The folder as Log.cs builds it ---
		private static readonly string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Log.LOGENABLEPATH.Substring(9, 7) + @"\EvvaVel");
		private const string STAMP = @"\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}";
		/// <summary>
		/// Regex.Escape makes the version's dots match literally, and \r?\n accepts either line
		/// ending.
		/// </summary>
		private static readonly string HEADER = @"\*{49}\r?\nDebug Write Start " + STAMP + @"\r?\n[^\r\n]* : " + Regex.Escape(Log.version) + @"\r?\n\*{49}\r?\n";

		//--- Start a log, then read it and delete it, and the folder when empty ---
		private static string Run(string[] args, string name, Action write) {
			string path = Path.Combine(directory, name);
			// CreateLog appends, so a file left over from an earlier run would add extra headers
			// to the text read back.
			if (File.Exists(path)) File.Delete(path);
			try {
				Log.LogEnable = true;
				Assert.True(Log.CreateLog(args));
				write();
				// Encoding.Unicode reads the file as UTF-16 little-endian.
				return File.ReadAllText(path, Encoding.Unicode);
			} finally {
				if (File.Exists(path)) File.Delete(path);
				// The folder is removed only when empty, so other logs in it survive.
				if (Directory.Exists(directory) && Directory.GetFileSystemEntries(directory).Length == 0) Directory.Delete(directory);
			}
		}

		//--- File name rules ---
		[Theory]
		[InlineData(null, "BrFaxRx.Log")]
		[InlineData("x x lan TestM1 127.0.0.1 00-11-22-33-44-55", "BrFaxRx_TestM1_127.0.0.1.Log")]
		[InlineData("x x LAN TestM2 null 00-11-22-33-44-55", "BrFaxRx_TestM2_00-11-22-33-44-55.Log")]
		[InlineData("x x usb TestM3", "BrFaxRx_TestM3_USB.Log")]
		public void CreateLogNamesFileFromArgsAndWritesHeader(string commandLine, string name) {
			string text = Run(commandLine == null ? null : commandLine.Split(' '), name, () => { });
			Assert.Matches("^" + HEADER + "$", text);
		}

		//--- Existing file ---
		[Fact]
		public void CreateLogAppendsHeaderToExistingFile() {
			string[] args = "x x usb TestAppend".Split(' ');
			string text = Run(args, "BrFaxRx_TestAppend_USB.Log", () => Log.CreateLog(args));
			// The second CreateLog with the same arguments adds another header instead of
			// truncating.
			Assert.Matches("^" + HEADER + HEADER + "$", text);
		}

		//--- Write ---
		[Fact]
		public void WriteTimestampsLinesAndKeepsATValues() {
			string text = Run("x x usb TestWrite".Split(' '), "BrFaxRx_TestWrite_USB.Log", () => {
				Log.Write("ExpectAT\tOK");
				Log.Write("RecvAT\tERROR");
				Log.Write(" indented");
			});
			// For the AT lines a tab follows the bracket, but not for the line that starts with a
			// space.
			Assert.Matches("^" + HEADER + @"\[" + STAMP + @"\]\tExpectAT\tOK\r?\n\[" + STAMP + @"\]\tRecvAT\tERROR\r?\n\[" + STAMP + @"\] indented\r?\n$", text);
			Assert.Equal(" indented", Log.preLog);
			Assert.Equal("OK", Log.expectValue);
			Assert.Equal("ERROR", Log.recvValue);
		}

		//--- Unhandled exception ---
		[Fact]
		public void CreateDumpWritesMessageAndStackTrace() {
			MyException thrown = null;
			try {
				throw new MyException("test failure");
			} catch (MyException ex) {
				thrown = ex;
			}
			// Calling the handler directly logs the exception without ending the test process.
			string text = Run(null, "BrFaxRx.Log", () => Log.CreateDump(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(thrown, true)));
			Assert.Contains("]\tUnhandledException=test failure" + thrown.StackTrace, text);
			Assert.Contains(nameof(CreateDumpWritesMessageAndStackTrace), thrown.StackTrace);
		}

		//--- Disabled ---
		[Fact]
		public void DisabledLogMakesAndKeepsNothing() {
			// This file is deleted first, so the final check shows that the disabled CreateLog
			// made none.
			string offNew = Path.Combine(directory, "BrFaxRx_TestOffNew_USB.Log");
			if (File.Exists(offNew)) File.Delete(offNew);
			string text = Run("x x usb TestOff".Split(' '), "BrFaxRx_TestOff_USB.Log", () => {
				Log.preLog = string.Empty;
				Log.LogEnable = false;
				Log.Write("ExpectAT\tOFF");
				Assert.True(Log.CreateLog("x x usb TestOffNew".Split(' ')));
			});
			Assert.Matches("^" + HEADER + "$", text);
			Assert.Equal(string.Empty, Log.preLog);
			Assert.NotEqual("OFF", Log.expectValue);
			Assert.False(File.Exists(offNew));
		}
	}
}
