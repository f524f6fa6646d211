/*
 * Holds five strings as static readonly fields, each decoded by StringDecoder.Decode once, when
 * the class is first used, and never reassigned.
 */
namespace aspNetMimeInternal
{
	internal class ConfigKeys
    {
		internal static readonly string Key1 = StringDecoder.Decode("ᓝᓎᓡᓝᒘᓑᓝᓖᓕ");
		internal static readonly string Key2 = StringDecoder.Decode("ᓝᓎᓡᓝᒘᓙᓕᓊᓒᓗ");
		internal static readonly string Key3 = StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓊᓕᓝᓎᓛᓗᓊᓝᓒᓟᓎ");
		internal static readonly string Key4 = StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓖᓒᓡᓎᓍ");
		internal static readonly string Key5 = StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝᒘᓛᓎᓕᓊᓝᓎᓍ");
	}
}
