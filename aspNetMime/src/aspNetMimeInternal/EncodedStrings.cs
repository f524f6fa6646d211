/*
 * Holds a fixed set of internal strings, each produced by passing an encoded literal through
 * StringDecoder.Decode once, when the class is first used. The fields are static readonly, so
 * every caller reads the same decoded values and no decoding repeats afterwards.
 */
using aspNetMime;

namespace aspNetMimeInternal
{
	internal class EncodedStrings
	{
		internal static readonly string EncodedString01 = StringDecoder.Decode("ᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒶᓒᓖᓎᒗᓌᓘᓖ");
		internal static readonly string EncodedString02 = StringDecoder.Decode("ᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒶᓒᓖᓎᒗᓌᓘᓖᒘᓕᓒᓌᓎᓗᒗᓊᓜᓙᓡ");

		internal static readonly string EncodedString03 = StringDecoder.Decode("ᓊᓜᓙᓗᓎᓝᓖᓒᓖᓎ");
		internal static readonly string EncodedString04 = StringDecoder.Decode("ᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗ");
		internal static readonly string EncodedString05 = StringDecoder.Decode("ᓙᓛᓘᓍᓞᓌᓝ");
		internal static readonly string EncodedString06 = StringDecoder.Decode("ᓗᓊᓖᓎ");
		internal static readonly string EncodedString07 = StringDecoder.Decode("ᓟᓎᓛᓜᓒᓘᓗ");
		internal static readonly string EncodedString08 = StringDecoder.Decode("ᓕᓒᓌᓎᓗᓜᓎᓝᓢᓙᓎ");
		internal static readonly string EncodedString09 = StringDecoder.Decode("ᓎᓡᓙᓒᓛᓎᓜ");

		internal static readonly string EncodedString10 = StringDecoder.Decode("ᓊᓜᓙᓗᓎᓝᓖᓒᓖᓎᒗᓡᓖᓕᒗᓕᓒᓌ");
		internal static readonly string ByteSequenceSearcher = StringDecoder.Decode("ᒽᓑᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᓌᓊᓗᒉᓕᓘᓊᓍᓎᓍᒉᓖᓊᓗᓞᓊᓕᓕᓢᒉᓋᓢᒉᓌᓊᓕᓕᓒᓗᓐᒉᒶᓒᓖᓎᒶᓎᓜᓜᓊᓐᓎᒗᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎᒑᒗᒗᒒᒉᓘᓛᒉᒶᓒᓖᓎᒶᓎᓜᓜᓊᓐᓎᒗᒵᓘᓊᓍᒵᓒᓌᓎᓗᓜᓎᒼᓝᓛᓒᓗᓐᒑᒗᒗᒗᒒᒗ");
		internal static readonly string EncodedString12 = StringDecoder.Decode("ᒪᓗᒉᓘᓗᓕᓒᓗᓎᒉᓟᓎᓛᓜᓒᓘᓗᒉᓘᓏᒉᓝᓑᓎᒉᓑᓎᓕᓙᒉᓏᓒᓕᓎᒉᓌᓊᓗᒉᓋᓎᒉᓏᓘᓞᓗᓍᒉᓊᓝᒉᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒶᓒᓖᓎᒗᓌᓘᓖᒘᓑᓎᓕᓙᒘ");

		/// <summary>
		/// Instances carry no state, since every member is static; readers use the fields through
		/// the class name.
		/// </summary>
		public EncodedStrings()
		{
		}
	}
}
