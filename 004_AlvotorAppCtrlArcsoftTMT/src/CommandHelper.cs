/*
 * Turns a Command and an optional argument into the command-line switch text for the player;
 * commands without a case give an empty string.
 */
using System;

namespace Alvotor.AppCtrl.ArcsoftTMT
{
	public static class CommandHelper
	{
		/// <summary>
		/// Converts <c>Command</c> to Arcsoft command-line parameters
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public static String ToParameters(Command command, Object parameter)
		{
			switch (command)
			{
				case Command.Play: return "-play";
				case Command.Pause: return "-pause";
				case Command.Stop: return "-stop";
				case Command.Forward: return "-forward";
				case Command.Backward: return "-backward";
				case Command.Prev: return "-previous";
				case Command.Next: return "-next";
				case Command.Resume: return "-resume";
				case Command.Menu: return "-menu";
				case Command.Popup: return "-popup";
				case Command.Info:
					{
						// Info is on (1) for Boolean true or any positive int; anything else,
						// including null, gives "-info 0".
						int on = 0;
						if (parameter is Boolean && ((Boolean)parameter) == true)
							on = 1;
						if (parameter is int && ((int)parameter) > 0)
							on = 1;
						return "-info " + on.ToString();
					}
				case Command.Chapter:
					{
						// Index commands take a positive int as it is and otherwise use 1:
						// parameter 3 gives "-chapter 3", while 0, -2, null or the string "3" give
						// "-chapter 1".
						int index = 1;
						if (parameter is int && ((int)parameter) > 0)
							index = (int)parameter;
						return "-chapter " + index.ToString();
					}
				case Command.Audio:
					{
						int index = 1;
						if (parameter is int && ((int)parameter) > 0)
							index = (int)parameter;
						return "-audio " + index.ToString();
					}
				case Command.Subtitle:
					{
						int index = 1;
						if (parameter is int && ((int)parameter) > 0)
							index = (int)parameter;
						return "-subtitle " + index.ToString();
					}
				// Title applies the same positive-int rule as Chapter.
				case Command.Title:
					{
						int index = 1;
						if (parameter is int && ((int)parameter) > 0)
							index = (int)parameter;
						return "-chapter " + index.ToString();
					}
			}
			return "";
		}
	}
}
