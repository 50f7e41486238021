/*
 * Enables logging, starts a log named from the command-line arguments, then writes each
 * standard-input line to it and prints the values Log kept.
 */
using System;
namespace EvvaVel
{
	public static class Program
	{
		//--- Main ---
		public static void Main(string[] args) {
			// Registered first, so the MyException raised by a "throw" line reaches
			// Log.CreateDump.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Log.CreateDump);
			Log.LogEnable = true;
			Log.CreateLog(args.Length == 0 ? null : args);

			//--- Log each input line ---
			string line;
			while ((line = Console.ReadLine()) != null) {
				if (line == "throw") throw new MyException("throw read from input");
				Log.Write(line);
			}
			Console.WriteLine("preLog: " + Log.preLog);
			Console.WriteLine("expectValue: " + Log.expectValue);
			Console.WriteLine("recvValue: " + Log.recvValue);
		}
	}
}
