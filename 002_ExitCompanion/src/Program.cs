/*
 * Kills every running process whose name matches the first command-line argument, printing success
 * or the exception message for each one.
 */
using System;
using System.Diagnostics;

namespace ExitCompanion;

internal class Program {
	static void Main(string[] args) {
		if (args.Length < 1) {
			Console.WriteLine("Name of process to close needed.");

			return;
		}

		string processName = args[0];

		// If no process matches, the loop never runs and nothing is printed.
		foreach (Process process in Process.GetProcessesByName(processName)) {
			try {
				process.Kill();
				Console.WriteLine("Process " + processName + " closed successful.");
			} catch (Exception exception) {
				Console.WriteLine("Error closing process " + processName + ": " + exception.Message);
			}
		}
	}
}
