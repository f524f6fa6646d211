/*
 * Holds one string, decoded by StringDecoder.Decode when the class initializes.
 */
namespace aspNetMimeInternal
{
    internal class SectionKeys
    {
        internal static readonly string Key1 = StringDecoder.Decode("ᓊᓕᓝᓎᓛᓗᓊᓝᓒᓟᓎ");
    }
}
