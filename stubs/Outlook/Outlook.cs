// Stand-in for Outlook's COM interop (Microsoft.Office.Interop.Outlook): not Outlook.
// Display writes the draft as an .eml file into Drafts, Send writes it into Outbox, both under the working directory.
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlImportance
    {
        olImportanceHigh = 2
    }

    public class Application
    {
        /// <summary>
        /// The itemType argument is ignored and a MailItem comes back for any value, unlike
        /// Outlook, which creates the type asked for.
        /// </summary>
        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class Attachments
    {
        public List<string> Archivos { get; } = new List<string>();

        public void Add(object source, object type, object position, object displayName)
        {
            Archivos.Add((string)source);
        }
    }

    public class MailItem
    {
        public string Subject { get; set; }
        public string To { get; set; }
        public string HTMLBody { get; set; }
        public OlImportance Importance { get; set; }
        public Attachments Attachments { get; } = new Attachments();

        /// <summary>
        /// The modal flag is ignored and no window opens, unlike Outlook, which shows the item for
        /// editing.
        /// </summary>
        public void Display(object modal)
        {
            Guardar("Drafts");
        }

        public void Send()
        {
            Guardar("Outbox");
        }

        void Guardar(string carpeta)
        {
            using (var mensaje = new MailMessage { From = new MailAddress("outlook@localhost"), Subject = Subject, Body = HTMLBody, IsBodyHtml = true })
            {
                mensaje.To.Add(To.Replace(';', ','));
                if (Importance == OlImportance.olImportanceHigh)
                {
                    mensaje.Priority = MailPriority.High;
                }
                foreach (string archivo in Attachments.Archivos)
                {
                    mensaje.Attachments.Add(new Attachment(archivo));
                }
                Directory.CreateDirectory(carpeta);
                new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = Path.GetFullPath(carpeta) }.Send(mensaje);
            }
        }
    }
}
