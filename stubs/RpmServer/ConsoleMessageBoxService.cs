// Stand-in for the RPM program's message boxes: writes each warning's title and text to the console.
using System;
using Elvedex.RPM.CommonInterfaces;

namespace Elvedex.RPM.Stubs
{
	public class ConsoleMessageBoxService : IMessageBoxService
	{
		public void ShowWarning(string title, string message)
		{
			Console.WriteLine("[{0}] {1}", title, message);
		}
	}
}
