/*
 * Holds five strings as static readonly fields, each decoded once by StringDecoder.Decode when the
 * class initializes, so all callers share the same instances.
 */
namespace aspNetMimeInternal
{
	internal class ValueKeys
    {
        internal static readonly string Key1 = StringDecoder.Decode("ᓋᓘᓞᓗᓍᓊᓛᓢ");
        internal static readonly string Key2 = StringDecoder.Decode("ᓌᓑᓊᓛᓜᓎᓝ");
        internal static readonly string Key3 = StringDecoder.Decode("ᓏᓒᓕᓎᓗᓊᓖᓎ");
        internal static readonly string Key4 = StringDecoder.Decode("ᓗᓊᓖᓎ");
        internal static readonly string Key5 = StringDecoder.Decode("ᓝᓢᓙᓎ");
    }
}
