/*
 * Prints each log message to the console as one line: the timestamp padded to 20 columns, the
 * severity to 10, the source to 30, then the text. Severity E sets dark red, W dark yellow and D
 * dark green. Any other severity keeps the current color. The color is reset after every line.
 */
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
	class ConsoleLogger : Log
	{

		public override void Show(List<MsgType> messages)
		{
			foreach (var message in messages)
			{
				if (message.severity == Severity.E)
				{
					Console.ForegroundColor = ConsoleColor.DarkRed;
				}
				if (message.severity == Severity.W)
				{
					Console.ForegroundColor = ConsoleColor.DarkYellow;
				}
				if (message.severity == Severity.D)
				{
					Console.ForegroundColor = ConsoleColor.DarkGreen;
				}
				Console.Write(String.Format("{0, -20}", message.timestamp));
				Console.Write(" ");
				Console.Write(String.Format("{0, -10}", message.severity));
				Console.Write(" ");
				Console.Write(String.Format("{0, -30}", message.source));
				Console.Write(" ");
				Console.Write(message.message);
				Console.WriteLine();
				Console.ResetColor();
			}
		}
	}
}
