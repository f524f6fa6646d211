/*
 * Holds one string, decoded once by StringDecoder.Decode on first use.
 */
namespace aspNetMimeInternal
{
    internal class MessageConstants
    {
        internal static readonly string Text = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓒᓜᒉᓊᒉᓖᓞᓕᓝᓒᒖᓙᓊᓛᓝᒉᓖᓎᓜᓜᓊᓐᓎᒉᓒᓗᒉᒶᒲᒶᒮᒉᓏᓘᓛᓖᓊᓝᒗᑶᑳ");
    }
}
