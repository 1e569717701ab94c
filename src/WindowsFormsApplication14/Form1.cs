/*
 * Opens a Crystal Reports file named on the command line and fills its parameters from a voucher
 * number. It can then export the report as a PDF and pass it on by SMTP, through a Thunderbird
 * compose window or to the system's default handler. The args constructor stores the arguments
 * and, in debug mode, echoes them. All the work happens in Form1_Load, which reads the arguments
 * by position: report path, number, recipient list, file name and subject, company id, company
 * name. Load calls sendMailSMTP only for the SMTP path, and the form closes itself after any
 * hand-off.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System;
using System.IO;
using System.Configuration;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;


namespace WindowsFormsApplication14
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Command-line arguments, set only by the args constructor and read by Form1_Load.
        /// </summary>
        string[] _args;
        bool _debug = false;
        int EstaEmpresa = 1;
        /// <summary>
        /// Subfolder name for exported PDFs; it stays empty with fewer than six arguments, so
        /// Path.Combine then yields the base folder itself.
        /// </summary>
        string EstaEmpresaNombre = "";

        public Form1()
        {
            try
            {
                // A failure here is shown and swallowed, so construction goes on with whatever
                // controls were created.
                InitializeComponent();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the viewer exists before the arguments
        /// are stored; Form1_Load reads _args, so this constructor must be used for Load to work.
        /// </summary>
        public Form1(string[] args)
            : this()
        {
            _args = args;

            // The marker file is looked up relative to the current working directory, and only its
            // presence matters.
            if (File.Exists("aprepviewCS.deb"))
            {
                _debug = true;
                MessageBox.Show("Debug = Verdadero");
            }

            if (_debug)
            {
                string l = string.Empty;
                int i = 0;
                // Lists each argument with its index, e.g. {"a.rpt", "15"} gives the lines
                // "[0]a.rpt" and "[1]15".
                foreach (var a in _args)
                {
                    l = l + "\n\r [" + i.ToString() + "]" + a;
                    i++;
                }
                MessageBox.Show(l);
            }
        }
     
        /// <summary>
        /// Builds an HTML message with one attachment and sends it synchronously. It returns true
        /// on success; on any exception it shows the message and returns false. The From address is
        /// built from emailRemitente alone.
        /// </summary>
        private bool sendMailSMTP( string nombreRemitente, string emailRemitente, string smtpServer, string smtpUser, string smtpPassUser,bool useSsl,int portSsl, string emailDestinatario, string asunto, string cuerpoMensaje, string archivoAdjunto,bool UseDefaultCredentials)
        {
            try
            {
                using (MailMessage mailMessage = new MailMessage())
                {



                    mailMessage.From = new MailAddress(emailRemitente);

                    // The body is sent as HTML, so Windows line breaks become <br /> tags.
                    string cuerpo_corregido = cuerpoMensaje.Replace("\r\n", "<br />");

                    mailMessage.Body = cuerpo_corregido;
                    mailMessage.IsBodyHtml = true;

                    foreach (string a in emailDestinatario.Split(';'))
                    {
                        mailMessage.To.Add(a.Trim());
                    }

                    mailMessage.Subject = asunto;

                    mailMessage.Attachments.Add(new Attachment(archivoAdjunto));

                    using (SmtpClient smtpClient = new SmtpClient(smtpServer))
                    {

                        smtpClient.EnableSsl = useSsl;
                        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                        // The port is set only when SSL is on; otherwise the client keeps its
                        // default port.
                        if (smtpClient.EnableSsl)
                            smtpClient.Port = portSsl;

                        smtpClient.UseDefaultCredentials = UseDefaultCredentials;

                        smtpClient.Credentials = new System.Net.NetworkCredential(smtpUser, smtpPassUser);

                        smtpClient.Send(mailMessage);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MailPresupuestoAdapter->sendMail");
                return false;
            }
        }



        private void Form1_Load(object sender, EventArgs e)
        {
            string a_subject = "";
            

            // With exactly one argument the report is only displayed, without parameters or
            // database logon.
            if (_args.Length == 1)
            {
                string archivoReporte = _args[0];
                ReportDocument cr = new ReportDocument();
                cr.Load(archivoReporte);
                crystalReportViewer1.ReportSource = cr;
                crystalReportViewer1.Refresh();
            }

            // From here on at least two arguments exist. The second must parse as an integer, or
            // nothing else happens and the viewer stays empty.
            if (_args.Length <= 1) return;


            int numero = 0;
            var resultado = int.TryParse(_args[1], out numero);

            string cuerpoDocumento = "";
            string asunto = "Comprobante Enviado";

            string strNrptfile = _args[0];

            // Company id and name are read only when all six positions are present;
            // Convert.ToInt16 throws if the fifth is not a number in the 16-bit range.
            if (_args.Length > 5)
            {
                EstaEmpresa = Convert.ToInt16(_args[4]);
                EstaEmpresaNombre = _args[5];
            }
            if (resultado)
            {
                ReportDocument cr = new ReportDocument();


                // A positive number selects a voucher by global entry number; a negative one uses
                // its magnitude as both range ends, e.g. -123 gives 123 to 123. Zero matches
                // neither branch, so nothing is loaded, exported or sent.
                if (numero > 0)
                {
                    cr.Load(strNrptfile);
                    cr.SetParameterValue("@Id_Empresa", EstaEmpresa);
                    cr.SetParameterValue("@N_AsientoGlobal", numero);
                    cr.SetParameterValue("@Flag_Terceros", 1);
                    cr.SetParameterValue("@Flag_Proforma", 0);
                    cr.SetParameterValue("@Flag_Rendicion", 0);

                    // The same entry number is also set in the second and third subreports,
                    // addressed by index, so their order in the report file matters.
                    cr.SetParameterValue("@N_AsientoGlobal", numero, cr.Subreports[1].Name);
                    cr.SetParameterValue("@N_AsientoGlobal", numero, cr.Subreports[2].Name);


                    // Database user and password come from the AppSettings keys DbUsuario and
                    // DbPassWord and are applied after the parameters.
                    cr.SetDatabaseLogon(ConfigurationManager.AppSettings["DbUsuario"], ConfigurationManager.AppSettings["DbPassWord"]);
                    crystalReportViewer1.ReportSource = cr;
                    crystalReportViewer1.Refresh();
                }
                if (numero < 0)
                {
                    cr.Load(strNrptfile);
                    // Customer, date range, voucher type and amount are fixed here; only the
                    // number range and the company vary.
                    cr.SetParameterValue("@Id_Cliente", 0);
                    cr.SetParameterValue("@Desde", "01/01/2001");
                    cr.SetParameterValue("@Hasta", "01/01/2019");
                    cr.SetParameterValue("@Comp", "X");
                    cr.SetParameterValue("@Numero_Desde", (-1 * numero));
                    cr.SetParameterValue("@Numero_Hasta", (-1 * numero));
                    cr.SetParameterValue("@Importe", string.Empty);
                    cr.SetParameterValue("@Id_Empresa", EstaEmpresa);
                    cr.SetDatabaseLogon(ConfigurationManager.AppSettings["DbUsuario"], ConfigurationManager.AppSettings["DbPassWord"]);
                    crystalReportViewer1.ReportSource = cr;
                    crystalReportViewer1.Refresh();
                    
                }

                // Export needs a third argument (the recipient, possibly empty) and a non-zero
                // number, that is, a report that was actually loaded. With no fourth argument the
                // file is named after the number, e.g. -123 gives "-123.PDF", and both the body
                // and a_subject stay empty.
                if (_args.Length > 2 && numero != 0)
                {
                    string nombreArchivo = numero.ToString();

                    // A fourth argument names the PDF and becomes the subject; the body then
                    // embeds that subject and the signature.
                    if (_args.Length > 3)
                    {
                        nombreArchivo = _args[3];

                        a_subject = _args[3];
                        asunto = a_subject;

                        string firma = string.Empty;
                        // A missing or unreadable Firma.txt leaves the signature empty instead of
                        // failing.
                        try
                        {
                            firma = File.ReadAllText("Firma.txt", Encoding.UTF8);
                        }
                        catch { }

                        // Because the body is HTML, lowercase accented vowels and ñ in the
                        // signature become named entities.
                        string lafirma = firma
                           .Replace("á", "&aacute;")
                           .Replace("é", "&eacute;")
                           .Replace("í", "&iacute;")
                           .Replace("ó", "&oacute;")
                           .Replace("ú", "&uacute;")
                           .Replace("ñ", "&ntilde;");



                        cuerpoDocumento = "Se adjunta comprobante " + a_subject + "  de acuerdo a lo normado por la Resolución General AFIP 3749/2015. <br />Se solicita confirmar la recepción del presente. <br /> " + lafirma;
                    }



                    // Exports go to a per-company folder under a fixed base path, which is created
                    // on first use.
                    string pathComprobantesNuevo = System.IO.Path.Combine(@"c:\sintia_update\", EstaEmpresaNombre);
                    if (!System.IO.Directory.Exists(pathComprobantesNuevo))
                        System.IO.Directory.CreateDirectory(pathComprobantesNuevo);

                    string archivoSalida;


                    archivoSalida = System.IO.Path.Combine(pathComprobantesNuevo, nombreArchivo + ".PDF");

                    // The PDF is written before the recipient is checked, so it exists even when
                    // nothing is sent.
                    cr.ExportToDisk(ExportFormatType.PortableDocFormat, archivoSalida);

                    string emailDestinatario = _args[2];

                    // With an empty recipient the report is only exported, and the form stays open
                    // showing it.
                    if (emailDestinatario != string.Empty)
                    {

                        // TipoServidor selects the hand-off: POP sends through sendMailSMTP,
                        // THUNDERBIRD opens a compose window, and any other value opens the PDF
                        // itself.
                        if (ConfigurationManager.AppSettings["TipoServidor"] == "POP")
                        {
                            bool ok=false;
                            string titulo = ConfigurationManager.AppSettings["Asunto"];
                            string nombreRemitente = ConfigurationManager.AppSettings["NombreRemitente"];
                            string emailRemitente = ConfigurationManager.AppSettings["EmailRemitente"];
                            string smtpServer = ConfigurationManager.AppSettings["SmtpServer"];
                            string smtpUser = ConfigurationManager.AppSettings["SmtpUsuario"];
                            string smtpPassWord = ConfigurationManager.AppSettings["SmtpPassWord"];
                            string DefaultCredentials = ConfigurationManager.AppSettings["UseDefaultCredentials"];

                            bool useDefaultCredentials = false;
                            // Only the exact string "1" enables these flags; any other value, or a
                            // missing key, leaves them false.
                            if (DefaultCredentials == "1")
                                useDefaultCredentials = true;

                            bool usaSsl = false;
                            // A configured subject equal to the empty string falls back to the
                            // argument subject; a missing key gives null, which is passed on
                            // unchanged.
                            if (titulo == string.Empty) titulo = a_subject;

                            if (ConfigurationManager.AppSettings["UsaSSL"] == "1")
                                usaSsl = true;

                            int puertoSsl = 587;
                            // The port key must parse as an integer, or int.Parse throws. A value
                            // of zero or less skips sending entirely, e.g. "465" sends on port 465
                            // while "0" sends nothing.
                            if (int.Parse(ConfigurationManager.AppSettings["puertoSSL"].Trim()) > 0)
                            {
                                puertoSsl = int.Parse(ConfigurationManager.AppSettings["puertoSSL"].Trim());

                                // The mail settings are shown before each send, and sending waits
                                // until this box is dismissed.
                                MessageBox.Show("nombreRemitente:" + nombreRemitente + "\nemailRemitente:" + emailRemitente + "\nsmtpServer:" + smtpServer + "\nsmtpUsuario:" + smtpUser + "\nbUsaSSL:" + usaSsl + "\npuertoSSL:" + puertoSsl + "\nmailTo:" + emailDestinatario + "\nasunto:" + titulo + "\ncuerpo:" + cuerpoDocumento + "\nattach" + archivoSalida + "\n");

                                ok = sendMailSMTP ( nombreRemitente,  emailRemitente,  smtpServer,  smtpUser,  smtpPassWord,  usaSsl,  puertoSsl,  emailDestinatario,  titulo,  cuerpoDocumento,  archivoSalida, useDefaultCredentials);
                            }
                           
                        }
                        else
                        {
                            if (ConfigurationManager.AppSettings["TipoServidor"] == "THUNDERBIRD")
                            {
                                // The -compose argument is built as comma-separated key=value
                                // pairs, each value in double quotes; the subject comes from the
                                // fourth argument.
                                string valor = " -compose to=" + '"' + emailDestinatario + '"' + "," + "body=" + '"' + cuerpoDocumento + '"' + "," + "subject=" + '"' + a_subject + '"' + "," + "attachment=" + '"' + archivoSalida + '"';

                                System.Diagnostics.Process.Start(@"C:\Program Files\Mozilla Thunderbird\thunderbird", valor);
                            }
                            else if (Environment.OSVersion.Platform == PlatformID.Unix)
                                // Mono no pasa un archivo que no es programa a xdg-open: se le da directamente.
                                System.Diagnostics.Process.Start("xdg-open", '"' + archivoSalida + '"');
                            else
                                System.Diagnostics.Process.Start(archivoSalida);
                        }



                        // The form closes once the PDF is handed off, whatever the outcome,
                        // after Load, which Mono needs.
                        BeginInvoke(new MethodInvoker(Close));

                    }

                }
            }

        }


        private void Form1_Load_1(object sender, EventArgs e)
        {

        }
    }
}
