using System;
using aspNetPOP3;

namespace aspNetPOP3Example
{
	/// <summary>
	/// Sets up a POP3 object for the server, user and password given on the command line (and an
	/// optional port) and prints the number of messages in the mailbox.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("Usage: aspNetPOP3Example.exe server user password [port]");
				return 2;
			}
			POP3 pop;
			try
			{
				pop = (args.Length > 3)
					? new POP3(args[0], args[1], args[2], int.Parse(args[3]))
					: new POP3(args[0], args[1], args[2]);
			}
			catch (Exception ex)
			{
				Console.WriteLine("The POP3 component refused to start: " + ex.Message);
				return 1;
			}
			try
			{
				pop.Connect();
				Console.WriteLine("Messages: " + pop.MessageCount());
				pop.Disconnect();
			}
			catch (Exception ex)
			{
				Console.WriteLine("POP3 error: " + ex.Message);
				return 1;
			}
			return 0;
		}
	}
}
