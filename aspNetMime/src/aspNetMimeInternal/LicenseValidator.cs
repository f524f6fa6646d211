/*
 * Finds, reads and checks a license file stored as XML. The path is either given by the caller or
 * found by trying candidate names against app settings, directories near the application and its
 * assemblies, and system directories. The text becomes a DataSet in one of two ways: a salted hash
 * check over selected fields, or an XML signature checked with an RSA key whose XML is decrypted
 * from an embedded payload. The matching product row is copied into a MessageEnvelope whose fields
 * are reused: messageId holds the XML text, subject the path, body the licensed major version,
 * recipient a type value and sender the expiry text. The check methods then compare body with the
 * assembly's major version and, for one type, the expiry with the clock, and report failure only
 * by throwing; EnsureLicense runs them in order and loads the license first when handed null.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using System.Configuration;

using System.Xml;

using aspNetMimeInternal;

namespace aspNetMimeInternal
{
    /// <summary>
    /// Holds no instance state: every member is static, and every failure surfaces as a plain
    /// Exception with a decoded message, so callers cannot tell failure kinds apart by type.
    /// </summary>
    internal class LicenseValidator
    {
        #region Deserialize License XML 

        /// <summary>
        /// A non-null argument is used as the path, mapped to a physical path inside a web request;
        /// null starts the search in Get, which also fills searchedFiles so the error below can
        /// list every probed location. Returns a filled envelope or throws, and never returns null.
        /// </summary>
        internal static MessageEnvelope LoadLicense(string xmlLic)
        {
            StringCollection searchedFiles = new StringCollection();
            // Get returns an empty string rather than null when the search finds nothing, which is
            // why the check below also treats blank as not found.
            xmlLic = Get(xmlLic, searchedFiles);

            StringBuilder msg;
            if (xmlLic == null || xmlLic.Trim().Length == 0)
            {
                msg = new StringBuilder();

                msg.Append(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓍᓢᓗᓊᓖᓒᓌᓊᓕᓕᓢᒉᓕᓘᓌᓊᓝᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒗᑶᑳ"));
                msg.Append(EncodedStrings.ByteSequenceSearcher);

                // The file list is only added when a search actually ran; a given path leaves
                // searchedFiles empty.
                if (searchedFiles.Count > 0)
                {
                    msg.Append(StringDecoder.Decode("ᑶᑳᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓕᓘᓌᓊᓝᓒᓘᓗᓜᒉᓠᓎᓛᓎᒉᓌᓑᓎᓌᓔᓎᓍᒕᒉᓋᓞᓝᒉᓗᓘᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗᑶᑳ"));
                    msg.Append(StringDecoder.Decode("ᒽᓛᓢᒉᓖᓘᓟᓒᓗᓐᒉᓝᓑᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᒋ") + EncodedStrings.EncodedString10 + StringDecoder.Decode("ᒋᒉᒉᓝᓘᒉᓘᓗᓎᒉᓘᓏᒉᓝᓑᓎᓜᓎᒉᓕᓘᓌᓊᓝᓒᓘᓗᓜᒗᑶᑳᑶᑳ"));

                    // Walks the list backwards, so the last probed location is printed first;
                    // entries whose lowercase form contains the decoded marker text are left out
                    // of the message even though they were probed.
                    for (int i = searchedFiles.Count - 1; i > -1; i--)
                    {
                        string f = searchedFiles[i];
                        if (f.ToLower().IndexOf(StringDecoder.Decode("ᓝᓎᓖᓙᓘᓛᓊᓛᓢᒉᓊᓜᓙᒗᓗᓎᓝᒉᓏᓒᓕᓎᓜ")) <= -1)
                        {
                            msg.Append(f);
                            msg.Append(StringDecoder.Decode("ᑶᑳ"));
                        }
                    }

                    msg.Append(StringDecoder.Decode("ᑶᑳᒷᓘᓝᓎᒣᒉᒿᓎᓛᓜᓒᓘᓗᒉᓗᓞᓖᓋᓎᓛᓜᒉᓌᓊᓗᒉᓋᓎᒉᓒᓗᓜᓎᓛᓝᓎᓍᒉᓝᓘᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᓗᓊᓖᓎᓜᒉᓒᓏᒉᓖᓞᓕᓝᓒᓙᓕᓎᒉᓖᓊᓓᓘᓛᒉᓟᓎᓛᓜᓒᓘᓗᓜᒉᓘᓏᒉᓝᓑᓎᒉᓜᓊᓖᓎᒉᓌᓘᓖᓘᓗᓎᓗᓝᒉᓊᓛᓎᒉᓛᓞᓗᓗᓒᓗᓐᒉᓘᓗᒉᓝᓑᓎᒉᓜᓢᓜᓝᓎᓖᒗ"));
                    msg.Append(StringDecoder.Decode("ᑶᑳᒼᓎᓎᒉᓝᓑᓎᒉᓑᓎᓕᓙᒉᓏᓒᓕᓎᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓎᓡᓊᓖᓙᓕᓎᓜᒉᓕᓘᓊᓍᓒᓗᓐᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᓜᒗᑶᑳ"));
                    msg.Append(EncodedStrings.EncodedString12);
                }
                throw new Exception(msg.ToString());
            }

            // Get does no existence check on a given path, so a missing file is caught here and
            // reported with the resolved path.
            if (!File.Exists(xmlLic))
            {
                throw new Exception(StringDecoder.Decode("ᒷᓘᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᓎᓡᓒᓜᓝᓜᒉᓊᓝᒉ") + xmlLic);
            }

            // The file is read as UTF-8, and the whole text, not the path, is passed on; the path
            // is kept only for messages and the envelope.
            StreamReader sr = new StreamReader(xmlLic, Encoding.UTF8);
            String strTemp = sr.ReadToEnd();
            sr.Close();
            sr = null;

            return ParseLicense(strTemp, xmlLic);
        }

        /// <summary>
        /// xmlLic is the license XML text and xmlLic2 the file path, or null when the text did not
        /// come from a file; the path only changes the error wording. GetLicense returns null both
        /// for blank text and for content rejected without an exception, and either case ends here
        /// in a throw.
        /// </summary>
        internal static MessageEnvelope ParseLicense(string xmlLic, string xmlLic2)
        {
            DataSet dsLic = GetLicense(xmlLic);

            if (dsLic == null)
            {
                if (xmlLic2 == null)
                {
                    throw new Exception(StringDecoder.Decode("ᒽᓑᓎᒉᓡᓖᓕᒉᓕᓒᓌᓎᓗᓜᓎᒉᓒᓜᒉᓌᓘᓛᓛᓞᓙᓝᒉᓘᓛᒉᓒᓗᓟᓊᓒᓍᒗᒉᒿᓒᓜᓒᓝᒉ") + EncodedStrings.EncodedString02 + StringDecoder.Decode("ᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒗ"));
                }
                string[] strss = new string[5];
                strss[0] = StringDecoder.Decode("ᒽᓑᓎᒉᓡᓖᓕᒉᓏᓒᓕᓎᒉᒑᓕᓘᓌᓊᓝᓎᓍᒉᓊᓝᒉ");
                strss[1] = xmlLic2;
                strss[2] = StringDecoder.Decode("ᒉᒒᒉᓒᓜᒉᓌᓘᓛᓛᓞᓙᓝᒉᓘᓛᒉᓒᓗᓟᓊᓕᓒᓍᒗᒉᒿᓒᓜᓒᓝᒉ"); strss[3] = EncodedStrings.EncodedString02; strss[4] = StringDecoder.Decode("ᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒗ"); throw new Exception(string.Concat(strss));
            }
            return Deserialize(dsLic, xmlLic, xmlLic2);
        }

        /// <summary>
        /// Copies the matching product row into a new envelope. messageId receives the raw XML text
        /// and subject the file path; the expiry checks later use subject != null to decide whether
        /// to name the file in their messages.
        /// </summary>
        private static MessageEnvelope Deserialize(DataSet dsLic, string xmlLic, string xmlLic2)
        {
            DataRow X = GetLicenseInfo(dsLic);

            if (X == null)
            {
                throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓙᓛᓘᓍᓞᓌᓝᒉᓛᓘᓠᒉᓒᓗᒉᓙᓛᓘᓍᓞᓌᓝᒉᓁᓖᓕᒉᓕᓒᓌᓎᓗᓜᓎᒗ"));
            }

            MessageEnvelope lic = new MessageEnvelope();
            lic.messageId = xmlLic;
            lic.subject = xmlLic2;

            // The DataRow indexer throws for a column the table lacks and yields DBNull for an
            // empty cell; DBNull.ToString gives an empty string, so an empty cell leaves the field
            // blank rather than null.
            if (X[EncodedStrings.EncodedString06] != null)
            {
                lic.charset = X[EncodedStrings.EncodedString06].ToString();
            }
            if (X[EncodedStrings.EncodedString08] != null)
            {
                lic.recipient = X[EncodedStrings.EncodedString08].ToString();
            }
            if (X[EncodedStrings.EncodedString09] != null)
            {
                lic.sender = X[EncodedStrings.EncodedString09].ToString();
            }
            if (X[EncodedStrings.EncodedString07] != null)
            {
                // body holds the text that CheckVersion and ValidateLicense later parse as the
                // licensed major version.
                lic.body = X[EncodedStrings.EncodedString07].ToString();
            }

            return lic;
        }

        /// <summary>
        /// Rejects a license whose number is lower than the running assembly's major version;
        /// minor, build and revision play no part. For example, body "3" passes for an assembly at
        /// 3.x or 2.x but throws for 4.0.
        /// </summary>
        internal static void CheckVersion(MessageEnvelope lic)
        {
            if (lic == null)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓗᓞᓕᓕᒉᓕᓒᓌᓎᓗᓜᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗᒉᒿᓒᓜᓒᓝᒉ") + EncodedStrings.EncodedString02 + StringDecoder.Decode("ᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒗ"));
            }
            if (lic.GetBody() == null || lic.GetBody().Trim().Length == 0)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒕᒉᓗᓞᓕᓕᒉᓙᓛᓘᓍᓞᓌᓝᒉᓕᓒᓌᓎᓗᓜᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗᒉᒿᓒᓜᓒᓝᒉ") + EncodedStrings.EncodedString02 + StringDecoder.Decode("ᒉᓏᓘᓛᒉᓖᓘᓛᓎᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒗ"));
            }


            int iLicenseVersion = -1;
            try
            {
                // int.Parse uses the current culture and rejects text such as "3.1"; a failure is
                // rethrown as a new Exception whose message is the full text of the original,
                // including its stack trace.
                iLicenseVersion = int.Parse(lic.GetBody());
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

            int iAssemblyVersionMajor = Assembly.GetExecutingAssembly().GetName().Version.Major;

            if (iAssemblyVersionMajor > iLicenseVersion)
            {
                throw new Exception(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓒᓜᒉᓘᓗᓕᓢᒉᓟᓊᓕᓒᓍᒉᓏᓘᓛᒉᓟᓎᓛᓜᓒᓘᓗᒉ") + iAssemblyVersionMajor + StringDecoder.Decode("ᒗᓡᒗᒉᒸᓋᓝᓊᓒᓗᒉᓊᒉᓟᓊᓕᓒᓍᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓛᓘᓖᒉ") + EncodedStrings.EncodedString01);
                // the license is for version 1, and the assembly is version 2
                // fail out - the license is not valid for this version
                // example fail: from v1 to v2
                // example ok: from v1.2 to v1.3
            }
        }

        /// <summary>
        /// Runs the version check and the expiry check in one pass without storing the parsed
        /// expiry on the envelope; CheckExpiration is the variant that stores it in sentDate.
        /// </summary>
        internal static void ValidateLicense(MessageEnvelope lic)
        {
            if (lic == null)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓗᓞᓕᓕᒉᓕᓒᓌᓎᓗᓜᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗ"));
            }
            if (lic.GetBody() == null || lic.GetBody().Trim().Length == 0)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓗᓞᓕᓕᒉᓙᓛᓘᓍᓞᓌᓝᒉᓟᓎᓛᓜᓒᓘᓗᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗ"));
            }


            int iLicenseVersion = -1;
            try
            {
                iLicenseVersion = int.Parse(lic.GetBody());
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

            int iAssemblyVersionMajor = GetMajorVersion();

            if (iAssemblyVersionMajor > iLicenseVersion)
            {
                throw new Exception(StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓒᓜᒉᓘᓗᓕᓢᒉᓟᓊᓕᓒᓍᒉᓏᓘᓛᒉᓟᓎᓛᓜᓒᓘᓗᒉ") + iAssemblyVersionMajor + StringDecoder.Decode("ᒗᓡᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᓗᒉᓞᓙᓍᓊᓝᓎᓍᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓛᓘᓖᒉ") + EncodedStrings.EncodedString01);
                // the license is for version 1, and the assembly is version 2
                // fail out - the license is not valid for this version
                // example fail: from v1 to v2
                // example ok: from v1.2 to v1.3
            }

            // Only envelopes whose type value, trimmed and lowercased with the current culture,
            // equals EncodedString04 carry an expiry; any other type passes without a date check.
            if (lic.GetRecipient().Trim().ToLower(CultureInfo.CurrentCulture) == EncodedStrings.EncodedString04)
            {
                // Suffix appended to each date-related failure message in this block.
                string ExpireInVery33 = StringDecoder.Decode("ᒭᓘᓠᓗᓕᓘᓊᓍᒉᓊᒉᓗᓎᓠᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓛᓘᓖᒉ") + EncodedStrings.EncodedString01 + StringDecoder.Decode("ᒗ");
                if (lic.GetSender() == null)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓍᓎᓝᓎᓛᓖᓒᓗᓎᒉᓎᓡᓙᓒᓛᓊᓝᓒᓘᓗᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33);
                }

                DateTime dExpires = DateTime.MinValue;

                try
                {
                    // The expiry text must match the decoded format exactly under the invariant
                    // culture; a mismatch throws FormatException, which is rewrapped here with the
                    // original as InnerException.
                    dExpires = DateTime.ParseExact(lic.GetSender(), StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍ"), CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓟᓊᓕᓒᓍᓊᓝᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33, e);
                }
                // The extra day is a grace period: an expiry value T stays valid while the local
                // clock reads up to T plus 24 hours, so a value at midnight keeps the license
                // usable for the whole of that calendar day.
                if (DateTime.Now > dExpires.AddDays(1d))
                {
                    string s = string.Empty;
                    // The message names the file only when the envelope came from one; subject is
                    // null when ParseLicense was given no path.
                    if (lic.subject == null)
                    {
                        s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                            + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                            + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓜᓎᒉᓊᓝᒉ")
                            + EncodedStrings.EncodedString01
                            + StringDecoder.Decode("ᒉᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    }
                    else
                    {
                        s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓘᓞᓗᓍᒉᓊᓝᒉᓄ")
                            + lic.subject
                            + StringDecoder.Decode("ᓆᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                            + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                            + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓜᓎᒉᓊᓝᒉ")
                            + EncodedStrings.EncodedString01
                            + StringDecoder.Decode("ᒉᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    }


                    throw new Exception(s);
                }
            }
        }

        /// <summary>
        /// Expiry-only check used by EnsureLicense. Besides throwing for a blank type or an expired
        /// license, it stores the parsed expiry in lic.sentDate, so that field is set only for the
        /// expiring type and only after this method has run.
        /// </summary>
        internal static void CheckExpiration(MessageEnvelope lic)
        {
            if (lic == null)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓗᓞᓕᓕᒉᓕᓒᓌᓎᓗᓜᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗᒉᒉᒻᓎᓏᓎᓛᒉᓝᓘᒉᓝᓑᓎᒉᓑᓎᓕᓙᒉᓏᓒᓕᓎᒉᓏᓘᓛᒉᓎᓗᓊᓋᓕᓒᓗᓐᒉᓕᓒᓌᓎᓗᓜᓒᓗᓐᒗ"));
            }
            // A null or whitespace type is an error here rather than being treated as a type
            // without expiry.
            if (lic.GetRecipient() == null || lic.GetRecipient().Trim().Length == 0)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓁᓖᓕᒉᒵᓒᓌᓎᓗᓜᓎᒉᓝᓢᓙᓎᒉᓘᓏᒉᓏᓘᓞᓗᓍᒗ"));
            }

            if (lic.GetRecipient().Trim().ToLower(CultureInfo.CurrentCulture) == EncodedStrings.EncodedString04)
            {
                string ExpireInVery33 = StringDecoder.Decode("ᒭᓘᓠᓗᓕᓘᓊᓍᒉᓊᒉᓗᓎᓠᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓛᓘᓖᒉ") + EncodedStrings.EncodedString01 + StringDecoder.Decode("ᒗ");
                if (lic.GetSender() == null)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓍᓎᓝᓎᓛᓖᓒᓗᓎᒉᓎᓡᓙᓒᓛᓊᓝᓒᓘᓗᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33);
                }

                DateTime dExpires = DateTime.MinValue;

                try
                {
                    dExpires = DateTime.ParseExact(lic.GetSender(), StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍ"), CultureInfo.InvariantCulture);
                    // Assigned inside the try, so a parse failure leaves sentDate untouched.
                    lic.sentDate = dExpires;
                }
                catch (Exception e)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓟᓊᓕᓒᓍᓊᓝᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33, e);
                }
                if (DateTime.Now > dExpires.AddDays(1d))
                {
                    // The message is first built in the form without a file name and then replaced
                    // when subject holds a path; the two texts differ only in naming the file.
                    string s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                        + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                        + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                        + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                        + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓗᓜᓎᒉᓊᓝᒉ")
                        + EncodedStrings.EncodedString01
                        + StringDecoder.Decode("ᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    if (lic.subject != null)
                    {
                        s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓄ")
                            + lic.subject
                            + StringDecoder.Decode("ᓆᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                            + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                            + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓗᓜᓎᒉᓊᓝᒉ")
                            + EncodedStrings.EncodedString01
                            + StringDecoder.Decode("ᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    }

                    throw new Exception(s);
                }
            }
        }

        /// <summary>
        /// Loads once and checks on every call: a null reference triggers the full search through
        /// LoadLicense, and the result is written back through ref so the caller can keep it and
        /// skip the search next time. Expiry is checked before version, so an expired license for
        /// an older major version reports expiry first.
        /// </summary>
        internal static void EnsureLicense(ref MessageEnvelope lic)
        {
            if (lic == null)
            {
                lic = LoadLicense((string)null);
            }
            CheckExpiration(lic);
            CheckVersion(lic);
        }

        /// <summary>
        /// Returns a readable status string rather than a date value. Types without expiry get a
        /// fixed decoded message; the expiring type gets a decoded prefix plus the date in short
        /// form, but the method still throws once that date plus the grace day has passed.
        /// </summary>
        internal static string GetExpiryDate(MessageEnvelope lic)
        {
            if (lic == null)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓗᓞᓕᓕᒉᓕᓒᓌᓎᓗᓜᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗ"));
            }
            if (lic.GetRecipient() == null || lic.GetRecipient().Trim().Length == 0)
            {
                throw new Exception(StringDecoder.Decode("ᒪᓗᒉᓒᓗᓟᓊᓕᓒᓍᒉᓁᓖᓕᒉᒵᓒᓌᓎᓗᓜᓎᒉᓝᓢᓙᓎᒉᓘᓏᒉᓏᓘᓞᓗᓍᒗ"));
            }
            string result = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓒᓜᒉᓊᒉᓗᓘᓗᒖᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓟᓎᓛᓜᓒᓘᓗᒗ");
            if (lic.GetRecipient().Trim().ToLower(CultureInfo.CurrentCulture) == EncodedStrings.EncodedString04)
            {
                string ExpireInVery33 = StringDecoder.Decode("ᒭᓘᓠᓗᓕᓘᓊᓍᒉᓊᒉᓗᓎᓠᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓛᓘᓖᒉ") + EncodedStrings.EncodedString01 + StringDecoder.Decode("ᒗ");
                if (lic.GetSender() == null)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓍᓎᓝᓎᓛᓖᓒᓗᓎᒉᓎᓡᓙᓒᓛᓊᓝᓒᓘᓗᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33);
                }

                DateTime dExpires = DateTime.MinValue;

                try
                {
                    dExpires = DateTime.ParseExact(lic.GetSender(), StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍ"), CultureInfo.InvariantCulture);
                    // result changes only after a successful parse; ToShortDateString follows the
                    // current culture, while the parse above used the invariant one.
                    result = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓟᓎᓛᓜᓒᓘᓗᒉᓎᓡᓙᓒᓛᓎᓜᒉᓘᓗᒉ") + dExpires.ToShortDateString();
                }
                catch (Exception e)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓟᓊᓕᓒᓍᓊᓝᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33, e);
                }
                if (DateTime.Now > dExpires.AddDays(1d))
                {
                    string s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                        + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                        + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                        + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                        + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓗᓜᓎᒉᓊᓝᒉ")
                        + EncodedStrings.EncodedString01
                        + StringDecoder.Decode("ᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    if (lic.subject != null)
                    {
                        s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓄ")
                            + lic.subject
                            + StringDecoder.Decode("ᓆᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                            + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                            + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓗᓜᓎᒉᓊᓝᒉ")
                            + EncodedStrings.EncodedString01
                            + StringDecoder.Decode("ᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    }

                    throw new Exception(s);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true for the expiring type and false for any other, but never returns for an
        /// expired license, which throws. CheckVersion runs first, so a null envelope or an
        /// outdated version throws before the type is examined.
        /// </summary>
        internal static bool IsEvaluationLicense(MessageEnvelope lic)
        {
            bool result = true;
            CheckVersion(lic);
            if (lic.GetRecipient().Trim().ToLower(CultureInfo.CurrentCulture) == EncodedStrings.EncodedString04)
            {
                string ExpireInVery33 = StringDecoder.Decode("ᒭᓘᓠᓗᓕᓘᓊᓍᒉᓊᒉᓗᓎᓠᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓛᓘᓖᒉ") + EncodedStrings.EncodedString01 + StringDecoder.Decode("ᒗ");
                if (lic.GetSender() == null)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓍᓎᓝᓎᓛᓖᓒᓗᓎᒉᓎᓡᓙᓒᓛᓊᓝᓒᓘᓗᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33);
                }

                DateTime dExpires = DateTime.MinValue;

                try
                {
                    dExpires = DateTime.ParseExact(lic.GetSender(), StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍ"), CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓟᓊᓕᓒᓍᓊᓝᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓍᓊᓝᓎᒗᒉ") + ExpireInVery33, e);
                }
                if (DateTime.Now > dExpires.AddDays(1d))
                {
                    string s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                        + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                        + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                        + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                        + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓗᓜᓎᒉᓊᓝᒉ")
                        + EncodedStrings.EncodedString01
                        + StringDecoder.Decode("ᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    if (lic.subject != null)
                    {
                        s = StringDecoder.Decode("ᒽᓑᓒᓜᒉᓕᓒᓌᓎᓗᓜᓎᒉᓄ")
                            + lic.subject
                            + StringDecoder.Decode("ᓆᒉᓑᓊᓜᒉᓎᓡᓙᓒᓛᓎᓍᒉᓘᓗᒉᓄ")
                            + dExpires.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒕᒉᓠᓑᓒᓌᓑᒉᓒᓜᒉᓋᓎᓏᓘᓛᓎᒉᓝᓘᓍᓊᓢᒐᓜᒉᓍᓊᓝᓎᒉᓘᓏᒉᓄ")
                            + DateTime.Now.ToString(StringDecoder.Decode("ᓜ"))
                            + StringDecoder.Decode("ᓆᒗᒉᒹᓕᓎᓊᓜᓎᒉᓙᓞᓛᓌᓑᓊᓜᓎᒉᓊᒉᓕᓒᓌᓎᓗᓜᓎᒉᓊᓝᒉ")
                            + EncodedStrings.EncodedString01
                            + StringDecoder.Decode("ᒗᒉᒽᓘᒉᓌᓘᓗᓝᓒᓗᓞᓎᒉᓢᓘᓞᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒕᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓊᓗᓘᓝᓑᓎᓛᒉᓎᓟᓊᓕᓞᓊᓝᓒᓘᓗᒉᓕᓒᓌᓎᓗᓜᓎᒗ");
                    }

                    throw new Exception(s);
                }
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        #endregion

        #region Get data set

        /// <summary>
        /// Tries the plain hashed format first and falls back to the signed format only when that
        /// attempt throws. If DeserializeUnencrypted returns null without throwing, for example for
        /// a version value of 1 or below, the signed path is skipped and null is returned. The bare
        /// throw rethrows the exception from the plain attempt when no RSA provider could be
        /// obtained.
        /// </summary>
        private static DataSet GetLicense(string xmlLic)
        {
            if (xmlLic == null)
            {
                return null;
            }
            if (xmlLic.Trim().Length == 0)
            {
                return null;
            }

            DataSet result = null;

            try
            {
                result = DeserializeUnencrypted(xmlLic);
            }
            catch
            {
                RSACryptoServiceProvider rsa = null;

                bool success = false;

                try
                {
                    rsa = GetRSA();
                    success = true;
                }
                catch
                {
                    success = false;
                }

                if (success)
                {
                    if (rsa != null)
                    {
                        // Returns null when the signature element is missing or the signature does
                        // not verify.
                        result = DeserializeEncrypted(rsa, xmlLic);
                    }
                }
                else
                {
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts the plain format only when a decoded info table has rows and its first row's
        /// version value, parsed as a double, exceeds 1; otherwise returns null. When accepted, the
        /// hash of the version text plus the stripped field text must equal the stored hash, or an
        /// exception is thrown, which GetLicense takes as the signal to try the signed format.
        /// </summary>
        private static DataSet DeserializeUnencrypted(string xmlLic)
        {
            // the license file is unencrypted
            DataSet ds = getDataSetFromString(xmlLic);
            DataTable td = ds.Tables[StringDecoder.Decode("ᒵᓒᓌᓎᓗᓜᓎᒲᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗ")];
            if (td != null && td.Rows.Count > 0)
            {
                DataRow r = td.Rows[0];
                string fingerprintFromFile = r[StringDecoder.Decode("ᒿᓎᓛᓜᓒᓘᓗ")].ToString();
                // NumberStyles.Any with the current culture allows signs, group separators and
                // currency symbols; a non-numeric value throws FormatException, which also sends
                // GetLicense to the signed path.
                double SignatureVersion = double.Parse(fingerprintFromFile, NumberStyles.Any);
                if (SignatureVersion > 1d)
                {
                    string hashType = r[StringDecoder.Decode("ᒱᒚ")].ToString();
                    string fingerprintFromFile2 = r[StringDecoder.Decode("ᒱᒛ")].ToString();
                    // The hash input starts with the version text exactly as stored, not its
                    // parsed value, so "2" and "2.0" hash differently.
                    fingerprintFromFile = fingerprintFromFile + strip(ds);
                    System.Security.Cryptography.HashAlgorithm ha = null;
                    // Only the decoded hash-type code selects MD5; with any other code no
                    // algorithm is set and fingerprint fails with an exception, so the plain
                    // attempt fails and GetLicense moves on to the signed format.
                    if (hashType == StringDecoder.Decode("ᒙ"))
                    {
                        ha = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    }
                    string fingerprintFromLic = fingerprint(fingerprintFromFile, ha);
                    if (fingerprintFromLic != fingerprintFromFile2)
                        throw new Exception(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᓕᓒᓌᓎᓗᓜᓎᒉᓑᓊᓜᓑᒉᓏᓘᓞᓗᓍᒗ"));
                }
                else
                {
                    ds = null;
                }
            }
            else
            {
                ds = null;
            }
            return ds;
        }

        /// <summary>
        /// Builds the text covered by the hash: one trimmed value from the first row of one decoded
        /// table, then three trimmed values from each row of another, in row order. A missing table
        /// contributes nothing, and reordering rows changes the hash. For instance, first value "A"
        /// and rows (x1,y1,z1),(x2,y2,z2) give "Ax1y1z1x2y2z2".
        /// </summary>
        private static string strip(DataSet ds)
        {
            string ret = string.Empty;
            if (ds.Tables[StringDecoder.Decode("ᒬᓞᓜᓝᓘᓖᓎᓛ")] != null)
            {
                ret = ds.Tables[StringDecoder.Decode("ᒬᓞᓜᓝᓘᓖᓎᓛ")].Rows[0][StringDecoder.Decode("ᓗᓊᓖᓎ")].ToString().Trim();
            }
            if (ds.Tables[StringDecoder.Decode("ᓙᓛᓘᓍᓞᓌᓝ")] != null)
            {
                foreach (DataRow r in ds.Tables[StringDecoder.Decode("ᓙᓛᓘᓍᓞᓌᓝ")].Rows)
                {
                    ret += r[StringDecoder.Decode("ᓟᓎᓛᓜᓒᓘᓗ")].ToString().Trim();
                    ret += r[StringDecoder.Decode("ᓗᓊᓖᓎ")].ToString().Trim();
                    ret += r[StringDecoder.Decode("ᓎᓡᓙᓒᓛᓎᓜ")].ToString().Trim();
                }
            }
            return ret;
        }

        /// <summary>
        /// Hashes salt prefix, UTF-8 text and salt suffix as one contiguous buffer and returns the
        /// Base64 digest, which the caller compares as a string with the value stored in the file.
        /// </summary>
        private static string fingerprint(string text, System.Security.Cryptography.HashAlgorithm ha)
        {
            byte[] buffaux = System.Convert.FromBase64String(saltPrefix);
            byte[] buffMessage = System.Text.Encoding.UTF8.GetBytes(text);
            byte[] buffaux2 = System.Convert.FromBase64String(saltSuffix);
            // checked makes an oversized total throw OverflowException instead of wrapping. If the
            // prefix were 3 bytes and the suffix 4, text "ab" would give a 9-byte buffer with the
            // text at offset 3 and the suffix at offset 5.
            byte[] saltBuffer = new byte[checked(buffaux.Length + buffMessage.Length + buffaux2.Length)];

            buffaux.CopyTo(saltBuffer, 0);
            buffMessage.CopyTo(saltBuffer, buffaux.Length);
            buffaux2.CopyTo(saltBuffer, buffaux.Length + buffMessage.Length);

            byte[] vals = ha.ComputeHash(saltBuffer);
            string retVal = System.Convert.ToBase64String(vals);

            return retVal;
        }

        /// <summary>
        /// Tries three ways to get a provider, each only after the previous one threw: the named
        /// container in the machine key store, the default container in the machine store, then a
        /// default provider. The object only needs to exist; DeserializeEncrypted loads the
        /// decrypted key into it before use.
        /// </summary>
        private static RSACryptoServiceProvider GetRSA()
        {
            RSACryptoServiceProvider rsa = null;
            try
            {
                System.Security.Cryptography.CspParameters param = new System.Security.Cryptography.CspParameters();
                param.KeyContainerName = GetKeyContainer();
                param.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
                rsa = new RSACryptoServiceProvider(param);
            }
            catch
            {
                try
                {
                    System.Security.Cryptography.CspParameters param = new System.Security.Cryptography.CspParameters();
                    param.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
                    rsa = new RSACryptoServiceProvider(param);
                }
                catch
                {
                    try
                    {
                        rsa = new RSACryptoServiceProvider();
                    }
                    catch
                    {

                    }
                }
            }
            // Reached only when all three attempts threw; the message names EncodedString03.
            if (rsa == null)
            {
                throw new Exception(StringDecoder.Decode("ᓄᒽᓑᓎᒉᒬᓛᓢᓙᓝᓘᓐᓛᓊᓙᓑᓒᓌᒉᒼᓎᓛᓟᓒᓌᓎᒉᒹᓛᓘᓟᓒᓍᓎᓛᒉᓌᓘᓞᓕᓍᒉᓗᓘᓝᒉᓋᓎᒉᓊᓌᓚᓞᓒᓛᓎᓍᒉᓏᓘᓛᒉᓝᓑᓒᓜᒉᓒᓗᓜᓝᓊᓗᓌᓎᒉᓘᓏᒉ")
                    + EncodedStrings.EncodedString03 + StringDecoder.Decode("ᒗᓆᒉ"));
            }
            return rsa;
        }

        /// <summary>
        /// Verifies an enveloped XML signature over the license text against the embedded RSA key
        /// and, only on success, parses the same text into a DataSet.
        /// </summary>
        private static DataSet DeserializeEncrypted(RSACryptoServiceProvider rsa, string xmlLic)
        {
            // the license file is encrypted
            DataSet ds = null;
            // Loads the decrypted key XML into the provider, replacing whatever key it held;
            // invalid key text throws out of this method and out of GetLicense.
            rsa.FromXmlString(DecryptKeyXml());

            XmlDocument xmlDoc = new XmlDocument();

            // Format the data string to be usable as an XML stream.
            XmlTextReader reader = new XmlTextReader(new StringReader(xmlLic));
            // With no resolver, the reader fetches no external entities or DTDs while the signed
            // document loads.
            reader.XmlResolver = null;

            // Moves the reader onto its first node before XmlDocument.Load consumes the rest.
            reader.Read();
            xmlDoc.Load(reader);

            // Create a new SignedXml object and pass it
            // the XML document class.
            SignedXml signedXml = new SignedXml(xmlDoc);

            try
            {
                // Takes the first element with the decoded local name and namespace; if none
                // exists the indexer yields null and LoadXml throws, which the catch turns into a
                // null result.
                System.Xml.XmlNode nodeList = xmlDoc.GetElementsByTagName(StringDecoder.Decode("ᒼᓒᓐᓗᓊᓝᓞᓛᓎ"), StringDecoder.Decode("ᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓠᒜᒗᓘᓛᓐᒘᒛᒙᒙᒙᒘᒙᒢᒘᓡᓖᓕᓍᓜᓒᓐᒌ"))[0];
                signedXml.LoadXml((System.Xml.XmlElement)nodeList);
            }
            catch
            {
                return null;
            }

            // Check the signature and return the result.
            if (signedXml.CheckSignature(rsa))
            {
                // The DataSet is built from the original text again, through the same DTD-refusing
                // reader settings as the plain path.
                ds = getDataSetFromString(xmlLic);
            }

            return ds;
        }
        #endregion

        /// <summary>
        /// The container name ends with the major version, so each major version uses its own
        /// container in the machine store.
        /// </summary>
        private static string GetKeyContainer()
        {
            return StringDecoder.Decode("ᒪᒲ") + EncodedStrings.EncodedString03 + GetMajorVersion().ToString();
        }

        /// <summary>
        /// Resolves the license path. A given path is only mapped and returned, with no existence
        /// check. Otherwise every candidate base name, most specific first, is tried against an app
        /// setting, the guessed directories and the system directories, and the first hit is
        /// returned; an empty string means nothing was found.
        /// </summary>
        private static string Get(string file, StringCollection searchedFiles)
        {
            if (file != null)
            {
                file = transformPathString(file);
                return file;
            }

            string[] names = getPossibleNames();
            string[] knownPaths = (string[])getGuessedDirectories().ToArray(typeof(string));
            string[] windowsPaths = getWindowsDirectoryPath();

            for (int j = 0; j < names.Length; j++)
            {
                string fileBase = names[j];

                string appName = fileBase + StringDecoder.Decode("ᒗᒵᓒᓌᓎᓗᓜᓎ");
                string fileName = fileBase + StringDecoder.Decode("ᒗᓡᓖᓕᒗᓕᓒᓌ");

                // A non-blank app setting is decisive: if the file it names is missing, this
                // throws at once instead of falling through to the directory search or to later,
                // less specific names.
                if (ConfigurationSettings.AppSettings[appName] != null)
                {
                    string settingPath = ConfigurationSettings.AppSettings[appName];

                    if (settingPath != null && settingPath.Trim().Length > 0)
                    {
                        if (File.Exists(settingPath))
                        {
                            return settingPath;
                        }
                        throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓕᓒᓌᓎᓗᓜᓎᒉᓏᓒᓕᓎᒉᓊᓝᒉ") + settingPath);
                    }
                }

                for (int i = 0; i < knownPaths.Length; i++)
                {
                    string dir = knownPaths[i];

                    // Paths are lowercased before being recorded and probed; searchedFiles both
                    // skips repeats across names and supplies the list shown in LoadLicense's
                    // error.
                    string pathFile = System.IO.Path.Combine(dir, fileName).ToLower();

                    if (!searchedFiles.Contains(pathFile))
                    {
                        searchedFiles.Add(pathFile);

                        if (File.Exists(pathFile))
                        {
                            return pathFile;
                        }
                    }
                } // for

                // check for windows core files

                for (int i = 0; i < windowsPaths.Length; i++)
                {
                    // System directory probes are not recorded in searchedFiles, and any exception
                    // from a path is swallowed so the search continues.
                    try
                    {
                        string dir = windowsPaths[i];

                        string pathFile = System.IO.Path.Combine(dir, fileName).ToLower();

                        if (File.Exists(pathFile))
                        {
                            return pathFile;
                        }
                    }
                    catch
                    {

                    }
                } // for
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects candidate directories in priority order: the application base, a decoded
        /// subdirectory of it and any private search path, then the directories of the executing,
        /// calling and entry assemblies. Each group has its own try, so one failure does not drop
        /// the others; addPath reduces each value to a directory and skips duplicates.
        /// </summary>
        internal static System.Collections.ArrayList getGuessedDirectories()
        {
            System.Collections.ArrayList pathList = new System.Collections.ArrayList(8);


            // 1. web executable directory
            string sBase;
            try
            {
                sBase = AppDomain.CurrentDomain.BaseDirectory;
                addPath(sBase, pathList);

                addPath(sBase + StringDecoder.Decode("ᓋᓒᓗ") + Path.DirectorySeparatorChar.ToString(),
                    pathList);

                if (AppDomain.CurrentDomain.RelativeSearchPath != null)
                {
                    sBase = Path.Combine(sBase,
                        AppDomain.CurrentDomain.RelativeSearchPath) + Path.DirectorySeparatorChar.ToString();

                    addPath(sBase, pathList);
                }
            }
            catch
            {
            }


            // 2. the directory that executing this very assembly
            try
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();

                if (executingAssembly != null)
                {
                    // CodeBase is a URI-style string while Location is a plain file path; both
                    // pass through addPath.
                    sBase = executingAssembly.CodeBase;
                    addPath(sBase, pathList);

                    sBase = executingAssembly.Location;
                    addPath(sBase, pathList);
                }
            }
            catch
            {
            }


            // 3. the directory that called this assembly
            try
            {
                Assembly callingAssembly = Assembly.GetCallingAssembly();

                if (callingAssembly != null)
                {
                    sBase = callingAssembly.CodeBase;
                    addPath(sBase, pathList);

                    sBase = callingAssembly.Location;
                    addPath(sBase, pathList);
                }
            }
            catch
            {
            }


            // 4. the directory that kicked it all off
            try
            {
                Assembly parent;
                parent = Assembly.GetEntryAssembly();

                // GetEntryAssembly can be null when the process was started by unmanaged code,
                // hence the check.
                if (parent != null)
                {
                    sBase = parent.CodeBase;
                    addPath(sBase, pathList);

                    sBase = parent.Location;
                    addPath(sBase, pathList);
                }
            }
            catch
            {
            }

            return pathList;
        }

        /// <summary>
        /// Returns the system directory, its parent and the runtime directory, in that order. A
        /// failure part-way keeps the entries already added, and an empty array comes back if the
        /// first step fails.
        /// </summary>
        private static string[] getWindowsDirectoryPath()
        {
            System.Collections.ArrayList retList = new System.Collections.ArrayList();

            string ps, sd;
            ps = System.IO.Path.DirectorySeparatorChar.ToString();

            try
            {
                sd = System.Environment.SystemDirectory;
                retList.Add(sd + ps);

                sd = System.IO.Path.GetDirectoryName(sd);
                retList.Add(sd + ps);

                sd = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                // Added without an appended separator; Path.Combine in Get accepts either form.
                retList.Add(sd);
            }
            catch
            {
            }

            if (retList.Count == 0)
            {
                return new string[0];
            }
            return ((string[])retList.ToArray(typeof(string)));
        }

        /// <summary>
        /// Reduces a path to its directory with one trailing separator and adds it once.
        /// GetDirectoryName drops the last segment, so a path ending in a separator keeps its own
        /// directory while a file path yields its folder; a Location ending in a DLL name yields
        /// the folder holding the DLL.
        /// </summary>
        private static void addPath(string path, System.Collections.ArrayList pathList)
        {
            if (path != null && path.Trim().Length > 0)
            {
                string ps;
                ps = System.IO.Path.DirectorySeparatorChar.ToString();

                path = transformPathString(path);

                path = System.IO.Path.GetDirectoryName(path);
                if (!path.EndsWith(ps))
                    path = path + ps;

                if (!pathList.Contains(path))
                    pathList.Add(path);
            }
        }

        /// <summary>
        /// Turns null into an empty string and, only during an HTTP request, maps virtual paths to
        /// physical ones with Server.MapPath. Values that start with one decoded marker character
        /// or contain another are left as they are, and mapping errors leave the input unchanged.
        /// </summary>
        private static string transformPathString(string file)
        {
            if (file == null)
            {
                return string.Empty;
            }

            if (HttpContext.Current != null)
            {
                // allow for use of web path values as inputs
                try
                {
                    if ((!file.StartsWith(StringDecoder.Decode("ᓅ"))) && (file.IndexOf(StringDecoder.Decode("ᒣ")) < 0))
                    {
                        file = HttpContext.Current.Server.MapPath(file);
                    }
                }
                catch
                {
                    // ignore any exception caused by inability to map server
                }
            }


            return file;
        }

        /// <summary>
        /// Derives candidate base names from the assembly name and version. The name loses leading
        /// and trailing dots and digits, then is extended step by step with major, minor, build and
        /// revision joined by a decoded separator. If a second series based on the raw name is
        /// needed, it follows. The list is returned reversed, so the last series, most specific
        /// first, is tried before the others.
        /// </summary>
        private static string[] getPossibleNames()
        {
            System.Reflection.Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.Collections.ArrayList filenames = new System.Collections.ArrayList();

            System.Reflection.AssemblyName fileInformation = thisExe.GetName();
            System.Version version = fileInformation.Version;
            string name = fileInformation.Name;
            string baseString = name;

            baseString = baseString.Trim(new char[] { '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });

            filenames.Add(baseString);
            baseString = baseString + StringDecoder.Decode("ᒗ") + version.Major.ToString();
            filenames.Add(baseString);
            baseString = baseString + StringDecoder.Decode("ᒗ") + version.Minor.ToString();
            filenames.Add(baseString);
            baseString = baseString + StringDecoder.Decode("ᒗ") + version.Build.ToString();
            filenames.Add(baseString);
            baseString = baseString + StringDecoder.Decode("ᒗ") + version.Revision.ToString();
            filenames.Add(baseString);

            // The fully extended string is trimmed the same way and compared with the raw name to
            // decide whether the raw name needs its own five candidates.
            baseString = baseString.Trim(new char[] { '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });

            if (baseString != name)
            {
                baseString = name;
                filenames.Add(baseString);
                baseString = baseString + StringDecoder.Decode("ᒗ") + version.Major.ToString();
                filenames.Add(baseString);
                baseString = baseString + StringDecoder.Decode("ᒗ") + version.Minor.ToString();
                filenames.Add(baseString);
                baseString = baseString + StringDecoder.Decode("ᒗ") + version.Build.ToString();
                filenames.Add(baseString);
                baseString = baseString + StringDecoder.Decode("ᒗ") + version.Revision.ToString();
                filenames.Add(baseString);
            }

            string[] retVal = new string[filenames.Count];
            int i = 0;
            int j;
            // Reverse copy: the last candidate added becomes the first one tried.
            for (j = filenames.Count - 1; j > -1; j--)
            {
                retVal[i] = filenames[j].ToString();
                i = i + 1;
            }
            return retVal;
        }

        /// <summary>
        /// Refills the shared static key and IV buffers from their Base64 fields; runs on every
        /// DecryptKeyXml call, always writing the same values.
        /// </summary>
        private static void loadByteArrays()
        {
            keyBytes = Convert.FromBase64String(block);
            ivBytes = Convert.FromBase64String(area);
        }

        /// <summary>
        /// Decrypts the embedded Base64 payload with Rijndael defaults (CBC mode, PKCS7 padding)
        /// and the static key and IV, returning the plaintext. The signed path passes the result to
        /// RSACryptoServiceProvider.FromXmlString, so it must be RSA key XML; a wrong key or IV
        /// surfaces as a CryptographicException when padding is checked.
        /// </summary>
        internal static string DecryptKeyXml()
        {
            loadByteArrays();
            byte[] destination = System.Convert.FromBase64String(EncryptedPayload);
            Rijndael myRij = Rijndael.Create();
            myRij.Key = keyBytes;
            myRij.IV = ivBytes;
            MemoryStream myMemStream = new MemoryStream();
            myMemStream.Write(destination, 0, destination.Length);
            myMemStream.Position = 0;
            CryptoStream myCrypto = new CryptoStream(myMemStream,
                myRij.CreateDecryptor(), CryptoStreamMode.Read);
            // StreamReader detects the encoding, defaulting to UTF-8; closing it also closes the
            // CryptoStream and the memory stream beneath it.
            StreamReader mySR = new StreamReader(myCrypto);
            string str = mySR.ReadToEnd();
            mySR.Close();
            return str;
        }

        /// <summary>
        /// Used by ValidateLicense and GetKeyContainer; CheckVersion computes the same value
        /// inline.
        /// </summary>
        internal static int GetMajorVersion()
        {
            int iAssemblyVersionMajor = Assembly.GetExecutingAssembly().GetName().Version.Major;
            return iAssemblyVersionMajor;
        }

        /// <summary>
        /// ReadXml infers the schema, so table and column names come from the element names in the
        /// text. DTDs are refused with an XmlException and no external resource is resolved, for
        /// both the plain and the signed paths.
        /// </summary>
        private static DataSet getDataSetFromString(string xmlLic)
        {
            DataSet dsLic = new DataSet();
            StringReader rdr = new StringReader(xmlLic);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(rdr, settings);
            dsLic.ReadXml(xmlReader);
            xmlReader.Close();
            rdr.Close();
            return dsLic;
        }

        /// <summary>
        /// Picks the first row of the product table whose product column, lowercased, equals
        /// EncodedString03 trimmed and lowercased. The row value itself is not trimmed, so spaces
        /// around it in the file prevent a match. Throws if the table or a matching row is missing
        /// and never returns null.
        /// </summary>
        private static DataRow GetLicenseInfo(DataSet dsLic)
        {
            DataTable dtLic = dsLic.Tables[EncodedStrings.EncodedString05];
            if (dtLic == null)
            {
                throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓙᓛᓘᓍᓞᓌᓝᒉᓝᓊᓋᓕᓎᒉᓒᓗᒉᓝᓑᓎᒉᓁᓖᓕᒉᓕᓒᓌᓎᓗᓜᓎᒗ"));
            }
            string Data = EncodedStrings.EncodedString03.Trim().ToLower(CultureInfo.CurrentCulture);
            DataRow r = null;
            foreach (DataRow row in dtLic.Rows)
            {
                if (row[EncodedStrings.EncodedString06] != null &&
                 row[EncodedStrings.EncodedString06].ToString().ToLower(CultureInfo.CurrentCulture) == Data)
                {
                    r = row;
                    break;
                }
            }

            if (r == null)
            {
                throw new Exception(StringDecoder.Decode("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓕᓘᓌᓊᓝᓎᒉᓙᓛᓘᓍᓞᓌᓝᒉᓗᓊᓖᓎᒉᓒᓗᒉᓙᓛᓘᓍᓞᓌᓝᒉᓕᓒᓌᓎᓗᓜᓎᒉᓝᓊᓋᓕᓎᒗ"));
            }
            return r;
        }

        /// <summary>
        /// Base64 text once decoded; fingerprint places the hash input between these prefix and
        /// suffix bytes, so both must match the values used when the stored hash was produced.
        /// </summary>
        private static string saltPrefix = StringDecoder.Decode("ᒠᒵᓢᒭᒠᓃᓒᓜᒠᓋᒼᓘ");
        private static string saltSuffix = StringDecoder.Decode("ᒠᓙᒬᓕᒠᓚᓢᓃᒠᒝᓒᒾᒠᒟᒼᓒ");
        /// <summary>
        /// Base64 ciphertext that DecryptKeyXml turns into the RSA key XML used for signature
        /// checks.
        /// </summary>
        internal static string EncryptedPayload = StringDecoder.Decode("ᒳᓟᓡᒻᓃᒿᒔᒳᓑᓗᒛᓐᓂᒰᓚᒮᓀᒙᒻᓊᒶᒹᒔᓘᓠᒱᒽᓃᒿᓋᓑᓘᓗᓐᓌᒪᒘᓂᓏᓢᒳᒯᓗᓒᒽᒶᓀᓀᓣᒙᒹᒺᒿᒡᒵᒜᓍᒼᓀᒺᓘᓟᒭᓏᓃᒯᒘᓏᒠᓡᒵᒽᓞᒞᓑᓐᒡᒺᓛᒯᒴᒡᒠᒳᓡᓚᒟᒳᓡᓂᓓᓣᓏᒹᓌᒞᓃᓀᓀᒔᒯᒾᒪᒿᒞᒘᓔᓒᓡᒟᓂᒮᒜᓜᓗᓜᓃᓑᒶᓠᓛᒢᓊᓁᒽᒳᓣᒽᒷᒳᓁᓁᓁᓋᒞᒷᒘᓟᓓᓜᒯᒱᒾᓀᒪᓚᓒᒼᓖᒳᒞᓊᓁᓢᒺᓜᒬᓛᓌᓙᒜᓟᓍᓎᒚᓟᒬᓗᓋᓣᒾᓣᒘᓕᓖᓝᓛᓢᓛᒮᒿᓓᒹᓠᒴᒵᓛᒪᒮᓔᒺᒺᒠᓊᒪᒰᓘᒹᓘᓓᓔᓠᓝᓍᒾᓃᒬᓟᒚᒱᒽᓒᒿᒺᒚᓢᒪᒯᓣᒮᓕᓣᓊᓌᓡᓚᓃᓜᓙᒚᒸᓜᒳᒟᓢᓁᓋᒸᓏᓊᓛᓔᒾᓔᒻᒶᒸᓓᓊᒱᒡᓟᓞᓓᒱᒠᒔᒾᓋᓐᒸᒢᓞᓏᒫᒘᒬᓖᒹᓓᒺᓐᒔᒮᓏᒪᓜᓗᒼᓙᓚᒱᓎᓠᓎᒷᓁᒰᒰᒽᓗᒠᓒᒟᒴᒔᓛᒞᒚᒰᒲᓖᓐᓠᒢᓐᓝᒰᒘᒪᒽᒟᓞᓛᒶᓃᓋᓌᒶᓞᒙᓘᓕᓃᒴᒛᓃᓛᓘᒶᒭᓖᒔᓍᒔᓑᒷᓕᒷᓊᒰᒺᒦᒦ");
        /// <summary>
        /// Base64 key (block) and IV (area) for DecryptKeyXml, turned into bytes by loadByteArrays.
        /// </summary>
        private static string block = StringDecoder.Decode("ᓛᒹᓔᒱᒔᒰᓢᒴᒝᓀᓊᒔᓍᒡᓂᓛᒲᓐᓕᓠᒻᓝᓟᒯᒚᒡᒬᓣᒙᒝᒻᓑᒷᒡᒠᓀᓟᓓᓛᓐᓎᒯᓐᒦ");
        private static string area = StringDecoder.Decode("ᓎᓁᒰᒳᒶᓣᒞᓋᒢᓢᓞᒠᓖᓑᒾᒻᓡᒠᓊᒠᒻᒪᒦᒦ");

        /// <summary>
        /// Filled by loadByteArrays before each decryption; null until the first DecryptKeyXml
        /// call.
        /// </summary>
        private static byte[] keyBytes;
        private static byte[] ivBytes;
    }
}
