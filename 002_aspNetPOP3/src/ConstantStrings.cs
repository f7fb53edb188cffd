/// <summary>
/// Holds a fixed set of strings, each produced by StringDecryptor.Decrypt from a literal when the
/// class is first initialized and then shared through static readonly fields. The literals are not
/// readable as written, so the text each field holds is known only at run time. Callers read these
/// fields rather than repeating the Decrypt calls.
/// </summary>
internal class ConstantStrings
{
	internal static readonly string PrimaryEncodedText = StringDecryptor.Decrypt("ᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒹᒸᒹᒜᒗᓌᓘᓖ");

	internal static readonly string SecondaryEncodedText = StringDecryptor.Decrypt("ᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒹᒸᒹᒜᒗᓌᓘᓖᒘᓕᓒᓌᓎᓗᒗᓊᓜᓙᓡ");

	internal static readonly string TertiaryEncodedText = StringDecryptor.Decrypt("ᓊᓜᓙᓗᓎᓝᓙᓘᓙᒜ");

	internal static readonly string EncodedTextFour = StringDecryptor.Decrypt("ᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗ");

	internal static readonly string EncodedTextFive = StringDecryptor.Decrypt("ᓙᓛᓘᓍᓞᓌᓝ");

	internal static readonly string EncodedTextSix = StringDecryptor.Decrypt("ᓗᓊᓖᓎ");

	internal static readonly string EncodedTextSeven = StringDecryptor.Decrypt("ᓟᓎᓛᓜᓒᓘᓗ");

	internal static readonly string EncodedTextEight = StringDecryptor.Decrypt("ᓕᓒᓌᓎᓗᓜᓎᓝᓢᓙᓎ");

	internal static readonly string EncodedTextNine = StringDecryptor.Decrypt("ᓎᓡᓙᓒᓛᓎᓜ");

	internal static readonly string EncodedTextTen = StringDecryptor.Decrypt("ᓊᓜᓙᓗᓎᓝᓙᓘᓙᒜᒗᓡᓖᓕᒗᓕᓒᓌ");

	internal static readonly string EncodedTextEleven = StringDecryptor.Decrypt("ᒽᓑᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᓌᓊᓗᒉᓕᓘᓊᓍᓎᓍᒉᓖᓊᓗᓞᓊᓕᓕᓢᒉᓋᓢᒉᓌᓊᓕᓕᓒᓗᓐᒉᒹᒸᒹᒜᒗᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎᒑᒗᒗᒒᒉᓘᓛᒉᒹᒸᒹᒜᒗᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒼᓝᓛᓒᓗᓐᒑᒗᒗᒗᒒᒗ");

	internal static readonly string EncodedTextTwelve = StringDecryptor.Decrypt("ᒪᓗᒉᓘᓗᓕᓒᓗᓎᒉᓟᓎᓛᓜᓒᓘᓗᒉᓘᓏᒉᓝᓑᓎᒉᓑᓎᓕᓙᒉᓏᓒᓕᓎᒉᓌᓊᓗᒉᓋᓎᒉᓏᓘᓞᓗᓍᒉᓊᓝᒉᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒹᒸᒹᒜᒗᓌᓘᓖᒘᓑᓎᓕᓙᒘ");
}
