using System;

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
}
