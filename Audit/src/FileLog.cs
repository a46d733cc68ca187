using System;
using System.IO;
using System.Reflection;

namespace Audit {

	public class FileLog {
		protected static String logFile = String.Empty;

		public static String LogFileName {
			get { return logFile; }
			set { logFile = value; }
		}

		public FileLog () {
		}

		public FileLog (String logFile) {
		}

		public static void Log (String msg) {
			// An empty name falls back to the executing assembly path with its extension swapped
			// for .log; the folders stay as they are.
			if (logFile == String.Empty) {
				logFile = Assembly.GetExecutingAssembly ().Location;
				logFile = Path.ChangeExtension (logFile, ".log");
			}
			FileInfo fInfo = new FileInfo (logFile);
			if (fInfo.Exists) {
				using (StreamWriter sw = fInfo.AppendText ()) {
					sw.Write ("");
					sw.Write (msg);
				}
			}
			else {
				using (StreamWriter sw = fInfo.CreateText ()) {
					sw.Write ("");
					sw.Write (msg);
				}
			}
		}

		public static void LogLine (String msg) {
			// Lines always end with CRLF, whatever the platform's newline is.
			Log (msg + "\r\n");
		}
	}
}
