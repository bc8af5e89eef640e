// Stand-in for the outside MAPIWrapper (sends a mail with attachments through the system's MAPI mail
// client; not served). No mail is sent: SendMail answers false and, when the caller asked for the mail
// dialog, tells the user that sending by e-mail is not available.
using System.Windows;

public class MAPIWrapper
{
    /// <summary>
    /// Would send the attachments to "to" with subject and body, through the mail client's dialog
    /// when showDialog is true. Returns false: no mail client is reached.
    /// </summary>
    public static bool SendMail(string to, string subject, string body, string[] attachments, bool showDialog)
    {
        if (showDialog)
        {
            MessageBox.Show("Sending by e-mail is not available.");
        }
        return false;
    }
}
