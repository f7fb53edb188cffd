/// <summary>
/// Gathers shared protocol values. Its string fields are each produced by StringDecryptor.Decrypt
/// from a literal when the class is first initialized; EncodedTextBlock is the only one not marked
/// readonly, so it can be reassigned. It also holds two fixed numbers, a byte marker and a buffer
/// size. The five byte-array properties allocate their array on the first get and return that same
/// instance afterwards, so a caller that writes into one changes it for every later caller. The
/// arrays overlap: DotBytes equals the first three bytes of TerminatorBytes and DotStuffBytes, and
/// DotTerminatorBytes equals the last three bytes of TerminatorBytes.
/// </summary>
internal class ProtocolBytes
{
	internal static readonly string ShortTokenOne = StringDecryptor.Decrypt("ᑶᑳ");

	internal static readonly string ShortTokenTwo = StringDecryptor.Decrypt("ᓍᓎᓕᓎᒉᓤᒙᓦᑶᑳ");

	internal static readonly string ShortTokenThree = StringDecryptor.Decrypt("ᒖᒮᒻᒻ");

	internal static readonly string ShortTokenFour = StringDecryptor.Decrypt("ᒔᒸᒴ");

	internal static readonly string ShortTokenFive = StringDecryptor.Decrypt("ᓕᓒᓜᓝᒉᓤᒙᓦᑶᑳ");

	internal static readonly string ShortTokenSix = StringDecryptor.Decrypt("ᓕᓒᓜᓝᑶᑳ");

	internal static readonly string ShortTokenSeven = StringDecryptor.Decrypt("ᓗᓘᓘᓙᑶᑳ");

	internal static readonly string ShortTokenEight = StringDecryptor.Decrypt("ᓙᓊᓜᓜᒉᓤᒙᓦᑶᑳ");

	internal static readonly string ShortTokenNine = StringDecryptor.Decrypt("ᓚᓞᓒᓝᑶᑳ");

	internal static readonly string ShortTokenTen = StringDecryptor.Decrypt("ᓛᓎᓝᓛᒉᓤᒙᓦᑶᑳ");

	internal static readonly string ShortTokenEleven = StringDecryptor.Decrypt("ᓛᓜᓎᓝᑶᑳ");

	internal static readonly string ShortTokenTwelve = StringDecryptor.Decrypt("ᓞᓜᓎᓛᒉᓤᒙᓦᑶᑳ");

	internal static readonly string ShortTokenThirteen = StringDecryptor.Decrypt("ᓜᓝᓊᓝᑶᑳ");

	internal static readonly string ShortTokenFourteen = StringDecryptor.Decrypt("ᓝᓘᓙᒉᓤᒙᓦᒉᓤᒚᓦᑶᑳ");

	internal static readonly string ShortTokenFifteen = StringDecryptor.Decrypt("ᓞᓒᓍᓕᒉᓤᒙᓦᑶᑳ");

	internal static readonly string ShortTokenSixteen = StringDecryptor.Decrypt("ᓞᓒᓍᓕᑶᑳ");

	internal static readonly byte DefaultByteMarker = 43;

	internal static readonly int BufferSize = 8192;

	internal static readonly string LongTextBlock = StringDecryptor.Decrypt("ᒲᓏᒉᓢᓘᓞᒉᓑᓊᓟᓎᒉᓗᓘᓝᒉᓎᓗᓊᓋᓕᓎᓍᒉᓕᓘᓐᓐᓒᓗᓐᒕᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒉᓖᓊᓢᒉᓋᓎᒉᓘᓋᓝᓊᓒᓗᓎᓍᒉᓋᓢᒉᓜᓎᓝᓝᓒᓗᓐᒉᒹᒸᒹᒜᒗᒵᓘᓐᒹᓊᓝᓑᒉᓊᓗᓍᒘᓘᓛᒉᓞᓜᓒᓗᓐᒉᒹᒸᒹᒜᒗᒵᓘᓐᒲᓗᒶᓎᓖᓘᓛᓢᒗ");

	internal static string EncodedTextBlock = StringDecryptor.Decrypt("ᒳᓟᓡᒻᓃᒿᒔᒳᓑᓗᒛᓐᓂᒰᓚᒮᓀᒙᒻᓊᒶᒹᒔᓘᓠᒱᒽᓃᒿᓋᓑᓘᓗᓐᓌᒪᒘᓂᓏᓢᒳᒯᓗᓒᒽᒶᓀᓀᓣᒙᒹᒺᒿᒡᒵᒜᓍᒼᓀᒺᓘᓟᒭᓏᓃᒯᒘᓏᒠᓡᒵᒽᓞᒞᓑᓐᒡᒺᓛᒯᒴᒡᒠᒳᓡᓚᒟᒳᓡᓂᓓᓣᓏᒹᓌᒞᓃᓀᓀᒔᒯᒾᒪᒿᒞᒘᓔᓒᓡᒟᓂᒮᒜᓜᓗᓜᓃᓑᒶᓠᓛᒢᓊᓁᒽᒳᓣᒽᒷᒳᓁᓁᓁᓋᒞᒷᒘᓟᓓᓜᒯᒱᒾᓀᒪᓚᓒᒼᓖᒳᒞᓊᓁᓢᒺᓜᒬᓛᓌᓙᒜᓟᓍᓎᒚᓟᒬᓗᓋᓣᒾᓣᒘᓕᓖᓝᓛᓢᓛᒮᒿᓓᒹᓠᒴᒵᓛᒪᒮᓔᒺᒺᒠᓊᒪᒰᓘᒹᓘᓓᓔᓠᓝᓍᒾᓃᒬᓟᒚᒱᒽᓒᒿᒺᒚᓢᒪᒯᓣᒮᓕᓣᓊᓌᓡᓚᓃᓜᓙᒚᒸᓜᒳᒟᓢᓁᓋᒸᓏᓊᓛᓔᒾᓔᒻᒶᒸᓓᓊᒱᒡᓟᓞᓓᒱᒠᒔᒾᓋᓐᒸᒢᓞᓏᒫᒘᒬᓖᒹᓓᒺᓐᒔᒮᓏᒪᓜᓗᒼᓙᓚᒱᓎᓠᓎᒷᓁᒰᒰᒽᓗᒠᓒᒟᒴᒔᓛᒞᒚᒰᒲᓖᓐᓠᒢᓐᓝᒰᒘᒪᒽᒟᓞᓛᒶᓃᓋᓌᒶᓞᒙᓘᓕᓃᒴᒛᓃᓛᓘᒶᒭᓖᒔᓍᒔᓑᒷᓕᒷᓊᒰᒺᒦᒦ");

	private static byte[] terminatorBytes;

	private static byte[] crLfBytes;

	private static byte[] dotStuffBytes;

	private static byte[] dotBytes;

	private static byte[] dotTerminatorBytes;

	public static byte[] TerminatorBytes
	{
		get
		{
			if (terminatorBytes == null)
			{
				terminatorBytes = new byte[5] { 13, 10, 46, 13, 10 };
			}
			return terminatorBytes;
		}
	}

	public static byte[] CrLfBytes
	{
		get
		{
			if (crLfBytes == null)
			{
				crLfBytes = new byte[2] { 13, 10 };
			}
			return crLfBytes;
		}
	}

	public static byte[] DotStuffBytes
	{
		get
		{
			if (dotStuffBytes == null)
			{
				dotStuffBytes = new byte[4] { 13, 10, 46, 46 };
			}
			return dotStuffBytes;
		}
	}

	public static byte[] DotBytes
	{
		get
		{
			if (dotBytes == null)
			{
				dotBytes = new byte[3] { 13, 10, 46 };
			}
			return dotBytes;
		}
	}

	public static byte[] DotTerminatorBytes
	{
		get
		{
			if (dotTerminatorBytes == null)
			{
				dotTerminatorBytes = new byte[3] { 46, 13, 10 };
			}
			return dotTerminatorBytes;
		}
	}
}
