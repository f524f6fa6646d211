/*
 * Holds twenty strings as static readonly fields, each decoded once by StringDecoder.Decode when
 * the class is first used. Callers refer to them only by key number, so every user of a key shares
 * the same decoded instance.
 */
namespace aspNetMimeInternal
{
    internal class HeaderKeys
    {
        internal static readonly string Key1 = StringDecoder.Decode("ᓋᓌᓌ");
        internal static readonly string Key2 = StringDecoder.Decode("ᓌᓌ");

        internal static readonly string Key3 = StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓍᓎᓜᓌᓛᓒᓙᓝᓒᓘᓗ");
        internal static readonly string Key4 = StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓍᓒᓜᓙᓘᓜᓒᓝᓒᓘᓗ");
        /// <summary>
        /// MimeAttachment.ToMimePart uses Key5 as the header name when it adds an attachment's
        /// content id to the part's headers.
        /// </summary>
        internal static readonly string Key5 = StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓒᓍ");
        internal static readonly string Key6 = StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓕᓘᓌᓊᓝᓒᓘᓗ");
        /// <summary>
        /// MimeAttachment.ToMimePart passes Key7 as the name of each part's ContentTransferEncoding
        /// header, so changing this value renames that header on every attachment part it builds.
        /// </summary>
        internal static readonly string Key7 = StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓝᓛᓊᓗᓜᓏᓎᓛᒖᓎᓗᓌᓘᓍᓒᓗᓐ");
        internal static readonly string Key8 = StringDecoder.Decode("ᓌᓘᓗᓝᓎᓗᓝᒖᓝᓢᓙᓎ");

        internal static readonly string Key9 = StringDecoder.Decode("ᓍᓊᓝᓎ");
        internal static readonly string Key10 = StringDecoder.Decode("ᓏᓛᓘᓖ");

        internal static readonly string Key11 = StringDecoder.Decode("ᓖᓎᓜᓜᓊᓐᓎᒖᓒᓍ");
        internal static readonly string Key12 = StringDecoder.Decode("ᓖᓒᓖᓎᒖᓟᓎᓛᓜᓒᓘᓗ");
        internal static readonly string Key13 = StringDecoder.Decode("ᓛᓎᓙᓕᓢᒖᓝᓘ");
        internal static readonly string Key14 = StringDecoder.Decode("ᓛᓎᓝᓞᓛᓗᒖᓙᓊᓝᓑ");

        internal static readonly string Key15 = StringDecoder.Decode("ᓜᓞᓋᓓᓎᓌᓝ");

        internal static readonly string Key16 = StringDecoder.Decode("ᓝᓘ");

        internal static readonly string Key17 = StringDecoder.Decode("ᓡᒖᓖᓊᓒᓕᓎᓛ");
        internal static readonly string Key18 = StringDecoder.Decode("ᓡᒖᓙᓛᓒᓘᓛᓒᓝᓢ");
        internal static readonly string Key19 = StringDecoder.Decode("ᓎᓛᓛᓘᓛᓜᒖᓝᓘ");
        internal static readonly string Key20 = StringDecoder.Decode("ᓜᓎᓗᓍᓎᓛ");
    }
}
