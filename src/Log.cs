/*
 * Writes a Unicode text debug log under the common application data folder, and does nothing
 * unless LogEnable is set. CreateLog must run first: it picks the file name from the command-line
 * arguments, stores the path in fullPath and writes a start banner, creating the directory and
 * widening its permissions when the file is new. Write then appends timestamped lines to that path
 * and keeps the last message and the last expected and received AT command text in public fields.
 * CreateDump can be attached to an unhandled exception event so the exception's message and stack
 * trace go through Write. Each file step swallows its own errors.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
namespace EvvaVel
{
	public static class Log
	{
		//--- Constant ---
		public static bool LogEnable = false;
		public const string LOGENABLEPATH = @"Software\Brother\InstalledInformation\Brother\PCFaxReceive";

		//--- EnvVar ---
		public static string preLog = string.Empty;
		public static string expectValue = string.Empty;
		public static string recvValue = string.Empty;
		private static string fullPath = string.Empty;
		private static string processName = Process.GetCurrentProcess().ProcessName;
        public static string version = "1.8.407.0";

		//--- Win API Import ---
		[DllImport("kernel32", EntryPoint="WritePrivateProfileString")]
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
		[DllImport("kernel32", EntryPoint="GetPrivateProfileString")]
		private static extern int GetPrivateProfileString(string section, string key, string lpDefault, StringBuilder lpReturnedString, int size, string filePath);

		//--- Handle EVENT for UNHANDLED EXCEPTION ---
		public static void CreateDump(object sender, UnhandledExceptionEventArgs args) {
			Exception ex = (Exception)args.ExceptionObject;
			string message = "UnhandledException=" + ex.Message + ex.StackTrace;
			Write(message);
		}

		//--- Create Log File ---
		public static bool CreateLog(string[] args) {
			try {
				// Returns without setting fullPath; later Write calls stay silent because they
				// check the same flag.
				if (LogEnable == false) return true;
				//--- Declare & Initialize ---
				string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), LOGENABLEPATH.Substring(9, 7) + @"\EvvaVel");
				string logName = string.Empty;

				//--- Process args ---
				if (args == null) {
					logName = "BrFaxRx.Log";
				} else {
					logName = GetFileName(args);
				}
                fullPath = Path.Combine(directory, logName);

				//--- Check Exist & Create logfile with UNICODE ---
				if (File.Exists(fullPath) == true ) {
					using (FileStream fs = new FileStream(fullPath, FileMode.Append, FileAccess.Write)) {
						using (StreamWriter writer = new StreamWriter(fs, System.Text.Encoding.Unicode)) {
							writer.WriteLine("*************************************************");
							writer.WriteLine(string.Format("{0}{1}", "Debug Write Start ", GetTime()));
							writer.WriteLine(string.Format("{0}{1}", "PC-FAX Receive Version : ", version));
							writer.WriteLine("*************************************************");
							writer.Flush();
							writer.Close();
						}
						fs.Close();
					}
					return true;
				} else {
					if (!Directory.Exists(directory))
					{
						Directory.CreateDirectory(directory);
					}
					SetEveryone(directory);
					// CreateNew throws if the file appeared after the Exists check, and the catch
					// below then skips the banner.
					using (FileStream fs = new FileStream(fullPath, FileMode.CreateNew)) {
						using (StreamWriter writer = new StreamWriter(fs, System.Text.Encoding.Unicode)) {
							writer.WriteLine("*************************************************");
							writer.WriteLine(string.Format("{0}{1}", "Debug Write Start ", GetTime()));
							writer.WriteLine(string.Format("{0}{1}", "PC-FAX Receive Version : ", version));
							writer.WriteLine("*************************************************");
							writer.Flush();
							writer.Close();
						}
						fs.Close();
					}
				}
			} catch {
			}
			// Reports success on every path, even when the log could not be created.
			return true;
		}

		//--- Permission ---
		private static void SetEveryone(string path) {
			try {
				// Both Allow rules grant ReadAndExecute plus Write, are added to the existing
				// descriptor and are written back in one SetAccessControl call; any failure is
				// ignored.
				var fInfo = new FileInfo(path);
				var fSecure = fInfo.GetAccessControl();
				var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
				fSecure.AddAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.ReadAndExecute | FileSystemRights.Write, AccessControlType.Allow));
				fSecure.AddAccessRule(new FileSystemAccessRule(usersSid, FileSystemRights.ReadAndExecute | FileSystemRights.Write, AccessControlType.Allow));
				fInfo.SetAccessControl(fSecure);
			} catch { }
		}

		//--- Make LogName from arg ---
		private static string GetFileName(string[] args) {
			// args[2] selects the naming: "lan" in any case uses args[3] as model with args[4], or
			// args[5] when args[4] is empty or the text "null"; e.g. model M1, args[4] "null",
			// args[5] X gives BrFaxRx_M1_X.Log, and any other value gives BrFaxRx_M1_USB.Log.
			string arg = args[2];
			if (arg.ToLower() == "lan") {
				string modelName	= args[3];
				string macAddress	= args[5];
				string ipAddress	= args[4];
				if (string.IsNullOrEmpty(ipAddress) || ipAddress == "null") {
					return string.Format(@"BrFaxRx_{0}_{1}.Log", modelName, macAddress);
				} else {
					return string.Format(@"BrFaxRx_{0}_{1}.Log", modelName, ipAddress);
				}
			} else {
				string modelName = args[3];
				return string.Format(@"BrFaxRx_{0}_{1}.Log", modelName, "USB");
			}
		}

		//--- INIREAD ---
		private static string ReadString(string section, string key, string filePath) {
			// A missing key, a failed call or an exception all yield an empty string, because the
			// default is empty and the buffer starts empty.
			StringBuilder temp = new StringBuilder(1024);
			try {
				GetPrivateProfileString(section, key, "", temp, 1024, filePath);
			} catch {
			}
			return temp.ToString();
		}

		//--- DEBUG OUTPUT ---
		public static void Write(string strlogtxt) {
			if (LogEnable == false) return;
			//--- Store AT command event ---
			preLog = strlogtxt;
			// The prefix includes its tab, and Replace strips every occurrence of it, not only the
			// leading one.
			if (strlogtxt.StartsWith("ExpectAT\t")) {
				expectValue = strlogtxt.Replace("ExpectAT\t", "");
			}
			if (strlogtxt.StartsWith("RecvAT\t")) {
				recvValue = strlogtxt.Replace("RecvAT\t", "");
			}
			try {
				// Text not starting with a space gets a leading tab after the bracketed timestamp;
				// space-led text is written as given.
				if (!strlogtxt.StartsWith(" ")) {
					strlogtxt = "\t" + strlogtxt;
				}
				// The file is reopened in append mode for every line, so nothing stays open
				// between calls; an empty fullPath makes the constructor throw and the line is
				// dropped.
				using(var sw = new StreamWriter(fullPath, true, System.Text.Encoding.Unicode)) {
					sw.WriteLine("[{0}]{1}", GetTime(), strlogtxt);
                    sw.Flush();
                    sw.Close();
                }	
			} catch {
			}
		}
		
		//--- Get Time ---
		public static string GetTime() {
			DateTime dt = DateTime.Now;
			// Zero-pads every field except the year, so hour 9, minute 5, second 3 gives 09:05:03.
			string dttm = string.Format("{0}/{1}/{2} {3}:{4}:{5}", dt.Year, dt.Month.ToString().PadLeft(2, '0'), dt.Day.ToString().PadLeft(2, '0')
												 , dt.Hour.ToString().PadLeft(2, '0'), dt.Minute.ToString().PadLeft(2, '0'), dt.Second.ToString().PadLeft(2, '0'));
			return dttm;			
		}
	}
}
