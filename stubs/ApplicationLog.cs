// Stand-in for ManicTime's Finkit.ManicTime.Shared.Logging assembly: writes to standard error, as ManicTime's log file is not here.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
	public static class ApplicationLog
	{
		public static void WriteInfo(string message)
		{
			Console.Error.WriteLine(message);
		}

		public static void WriteError(Exception exception)
		{
			Console.Error.WriteLine(exception.Message);
		}
	}
}
