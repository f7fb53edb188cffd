using System;
using System.Globalization;

internal static class StringDecryptor
{
	static internal string Decrypt(string exChars)
	{
		 char[] exBuilder = exChars.ToCharArray();
		 char[] exChar = exBuilder;
					
		// Each character is shifted down by the same fixed offset, and interning makes repeated
		// calls return one shared instance.
		for (int exIndex = exBuilder.Length - 1; exIndex >= 0; --exIndex)
			exBuilder[exIndex] = (char) (exChar[exIndex] - 5225);
		return String.Intern(new String(exBuilder));
	}
}
internal class StringHolder
{
	internal string Text;

	/// <summary>
	/// True when the reply to this command is a listing that ends with the terminator line
	/// (message list, message retrieval, top lines, unique-id list), not a single status line.
	/// </summary>
	internal bool IsMultiLine;

	/// <summary>
	/// Builds a protocol command: Text is the ProtocolBytes token of the command number, formatted
	/// with args (null for a command without arguments). Number 4 is the server greeting, which
	/// is only read: nothing is sent, so Text is empty.
	/// </summary>
	/// <remarks>
	/// The numbers are matched to the tokens by the code's structure only: the two-argument token
	/// goes to the only two-argument command (10); the two token pairs sharing a word go, in field
	/// order, to the two commands used with and without an argument (7/8, 13/14); the remaining
	/// one-argument and no-argument tokens go, in field order, to the remaining commands of the
	/// same kind in number order.
	/// </remarks>
	internal StringHolder(int command, object[] args)
	{
		string token;
		switch (command)
		{
			case 1: token = ProtocolBytes.ShortTokenTwo; break;
			case 2: token = ProtocolBytes.ShortTokenEight; break;
			case 3: token = ProtocolBytes.ShortTokenSeven; break;
			case 4: token = string.Empty; break;
			case 5: token = ProtocolBytes.ShortTokenNine; break;
			case 6: token = ProtocolBytes.ShortTokenEleven; break;
			case 7: token = ProtocolBytes.ShortTokenSix; break;
			case 8: token = ProtocolBytes.ShortTokenFive; break;
			case 9: token = ProtocolBytes.ShortTokenTen; break;
			case 10: token = ProtocolBytes.ShortTokenFourteen; break;
			case 11: token = ProtocolBytes.ShortTokenTwelve; break;
			case 12: token = ProtocolBytes.ShortTokenThirteen; break;
			case 13: token = ProtocolBytes.ShortTokenFifteen; break;
			case 14: token = ProtocolBytes.ShortTokenSixteen; break;
			default: throw new ArgumentOutOfRangeException("command");
		}
		Text = (args == null) ? token : String.Format(CultureInfo.InvariantCulture, token, args);
		IsMultiLine = (command == 7) || (command == 9) || (command == 10) || (command == 14);
	}
}
