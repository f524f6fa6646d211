/*
 * Parses the .eml file named by the first argument, then prints its subject, addresses, date and
 * every part with its content type and attachment name. It also prints the decoded text of the
 * first text part that is not an attachment, and with a second argument it saves each attachment
 * into that folder.
 */
using System;
using System.IO;
using aspNetMime;

namespace ReadMessage
{
	/// <summary>
	/// Prints the envelope and parts of an .eml file, and saves its attachments to a folder.
	/// Usage: ReadMessage.exe message.eml [folder]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("Usage: ReadMessage.exe message.eml [folder]");
				return 1;
			}
			MimeMessage message = new MimeMessage();
			using (FileStream stream = File.OpenRead(args[0]))
			{
				message.Parse(stream);
			}
			// Subject is a header object that is null when the message has none, so its Value is
			// read only when present.
			Console.WriteLine("Subject: " + (message.Subject == null ? string.Empty : message.Subject.Value));
			Console.WriteLine("From: " + message.From);
			Console.WriteLine("To: " + message.To);
			Console.WriteLine("CC: " + message.CC);
			Console.WriteLine("Date: " + message.Date);
			MimePart firstText = null;
			foreach (MimePart part in message.RetrieveAllParts())
			{
				Console.WriteLine("Part: " + part.ContentTypeString + " " + part.AttachmentName());
				// Only the first match is kept, with the content type compared in any letter case;
				// later text parts are just listed.
				if (firstText == null && !part.IsAttachment() && part.ContentTypeString != null && part.ContentTypeString.ToLower().StartsWith("text/"))
				{
					firstText = part;
				}
			}
			// A message without child parts carries its body itself, so the message is printed as
			// the text part.
			if (firstText == null && message.MimeParts.Count == 0)
			{
				firstText = message;
			}
			if (firstText != null)
			{
				Console.WriteLine();
				Console.WriteLine(firstText.DecodedText());
			}
			if (args.Length > 1)
			{
				foreach (MimePart attachment in message.Attachments)
				{
					// The true argument lets a file of the same name in the folder be overwritten.
					attachment.Save(args[1], true);
				}
			}
			return 0;
		}
	}
}
