using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Text;

using UnityEngine;
using UnityEngine.Networking;

public class FEmail
{
	public static string SenderEmail = "support@mail.example";
	public static string SmtpUserName = "postmaster@mail.example";
	public static string SmtpPassword = "<SMTP_PASSWORD>";

    public static bool APISendWithImageAndFiles(string recipient, string bccRecipient, string title, string body, string imageFilename, float jpgCompressionQuality, string[] additionalFiles,
                                                string sendMethod = null, string cancelMethod = null, bool allowAsync = true)        //okay this isn't really supported but we were really dropping the ball on moving all the calls to one function
    {
        try {
            string playerName = "Fate BugReport";
            //gross...should probably have the calling page do this
            if (FApp.PlayerData != null && FApp.PlayerData.BugReportName.Valid()) {
                playerName = FApp.PlayerData.BugReportName;
            }

            //just make sure we don't modify the array the user gave us
            string[] attachFiles;
            // Attachments are copied into a new array with the image first, so the caller's array
            // is left untouched.
            if (additionalFiles == null) 
                attachFiles = new string[] { imageFilename };
            else {
                attachFiles = new string[additionalFiles.Length + 1];
                attachFiles[0] = imageFilename;
                for (int i = 0; i < additionalFiles.Length; i++) 
                    attachFiles[i + 1] = additionalFiles[i];
            }

            //okay now we just call the new API func to handle all the attachments.
            return MailgunSendHttp($"\"{playerName} (FateBugReport)\" <{SenderEmail}>", recipient, recipient, bccRecipient, title, body, attachFiles, allowAsync == false);
        } catch (Exception err) {
            // Every exception becomes a false result.
            return false;
        }
    }


    //trying to match this signature for the new thing we are doing so we don't have to update all the callsites
    public static bool APISendBasic(string from, string recipient, string bccRecipient, string title, string body, bool allowAsync = true)
	{
		try {
			MailMessage email = new MailMessage();
			email.From = new MailAddress(SenderEmail, from);
			email.To.Add(recipient);
            // BCC is added only when it is valid, so a null or empty BCC adds no address.
            if(bccRecipient.Valid()) email.Bcc.Add(bccRecipient);
            email.Subject = title;
			email.Body = body;
			email.ReplyToList.Add(recipient);

            SmtpClient client = new SmtpClient("smtp.mailgun.org", 587);
            client.Credentials = new NetworkCredential(SmtpUserName, SmtpPassword);
            client.UseDefaultCredentials = false;
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.EnableSsl = true;
            // The handler does nothing, so async failures are not reported. The return value only
            // means the send was started.
            client.SendCompleted += new SendCompletedEventHandler(SendCompleted);

            // With SendAsync, the title is passed as the user token.
            if (allowAsync) client.SendAsync(email, title);
            else client.Send(email);
			return true;
		} catch (Exception err) {
			return false;
		}
	}

	private static void SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
	{
	}

	// since we are not using native dialogs, we can pretty much count on
	// this function failing every time (because in every context we will be disabled usually)
	public static bool CanShowComposer()
	{
		return false;
	}

    //stubed out since we are not using natives any more
    public static bool ShowComposerWithImageAndFiles(string recipient, string bccRecipient, string title, string body, string imageFilename, float jpgCompressionQuality, string[] additionalFiles,
                                                string sendMethod = null, string cancelMethod = null, bool allowAsync = true)
    {
        return false;
    }
    //https://documentation.mailgun.com/en/latest/api-sending.html#sending

    public static bool MailgunSendHttp(string sender, string replyTo, string recipient, string bccRecipient, string subject, string body, string[] attachFiles, bool blockTilDone)
    {
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("from", sender));
        // Empty fields are left out of the form. Only the from field is always sent.
        if (!string.IsNullOrEmpty(recipient)) formData.Add(new MultipartFormDataSection("to", recipient));
        if (!string.IsNullOrEmpty(bccRecipient)) formData.Add(new MultipartFormDataSection("bcc", bccRecipient));
        if (!string.IsNullOrEmpty(replyTo)) formData.Add(new MultipartFormDataSection("h:Reply-To", replyTo));
        if (!string.IsNullOrEmpty(subject)) formData.Add(new MultipartFormDataSection("subject", subject));
        if (!string.IsNullOrEmpty(body)) formData.Add(new MultipartFormDataSection("text", body));

     
        if (attachFiles != null) {
            foreach (string fname in attachFiles) {
                // Missing files and empty or unreadable files are skipped without any error.
                if (File.Exists(fname)) {
                    byte[] imgData = FUtil.ReadAllBytes(fname);
                    if (imgData != null && imgData.Length > 0) { 
                        // Each file is sent as a separate attachment part, named by its file name
                        // without the path.
                        MultipartFormFileSection fileSection = new MultipartFormFileSection("attachment", imgData, Path.GetFileName(fname), "application/octet-stream");
                        formData.Add(fileSection);
                    }
                }
            }
        }

        var request = UnityWebRequest.Post("https://api.mailgun.net/v3/mail.example/messages", formData);
        string mgdomain = "api:<MAILGUN_API_KEY>";
        // HTTP Basic auth expects "user:key" encoded as Base64.
        string encodedAPIKey = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(mgdomain));
        request.SetRequestHeader("AUTHORIZATION", "Basic " + encodedAPIKey);

        var op = request.SendWebRequest();
        op.completed += (obj) =>
        {
            bool httpError = request.isNetworkError;
            bool generalProtocolError = request.isHttpError;
        };

        if (blockTilDone) {
            while (!op.isDone) { 
            }
        }

        // The result reports only that the request was issued. HTTP errors are read in the
        // callback but not surfaced.
        return true;
    }
}
