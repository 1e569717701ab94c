using System;
using System.Configuration;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ReportesCrystal
{
    public partial class Form1 : Form
    {
 

        private string[] _args; 

        public Form1(string[] args)
        {
            InitializeComponent();
            _args = args;
        }

        
        private void button1_Click(object sender, EventArgs e)
        {
           
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Declaracion de variables 
            string archivoReporte = string.Empty;
            int numero;
            bool esNumero;
            string enviado = "";
            // Si existe una path del Reporte Lo carga y lo muestra . 
            if (_args.Length == 1)
            {
                archivoReporte = _args[0];
                CrystalDecisions.CrystalReports.Engine.ReportDocument repdoc =
                      new CrystalDecisions.CrystalReports.Engine.ReportDocument();
                  repdoc.Load(archivoReporte);
                 crystalReportViewer1.ReportSource = repdoc;
                 crystalReportViewer1.Refresh();
            }
            

            if (_args.Length > 1)
            {
                // Carga valores comunes para Reporte y Envio de correos electronicos.
                esNumero = Int32.TryParse(_args[1], out numero);
                string nombre_pdf = "";
                string Subject = "Comprobante Enviado";
                string cuerpo = "";
                
                //Valores comunes del reporte.        
                archivoReporte = _args[0];
                // If the second argument is not an integer, no report is loaded and the viewer
                // stays empty.
                if (esNumero == true)
                {
                    CrystalDecisions.CrystalReports.Engine.ReportDocument repdoc = new CrystalDecisions.CrystalReports.Engine.ReportDocument();

                    // Si es un numero positivo este va a ser un Numero de Asiento , Para operaciones normales  
                    if (numero > 0)
                    {
                        // A value of zero matches neither this branch nor the negative one, so no
                        // report is loaded, given parameters, exported or mailed.
                        repdoc.Load(archivoReporte);
                        // Valiables para el Reporte 
                        repdoc.SetParameterValue("@Id_Empresa", 1);
                        repdoc.SetParameterValue("@N_AsientoGlobal", numero);
                        repdoc.SetParameterValue("@Flag_Terceros", 1);
                        repdoc.SetParameterValue("@Flag_Proforma", 0);
                        repdoc.SetParameterValue("@Flag_Rendicion", 0);
                        // Variables para el los Subreportes . 
                        repdoc.SetParameterValue("@N_AsientoGlobal", numero, repdoc.Subreports[1].Name);
                        repdoc.SetParameterValue("@N_AsientoGlobal", numero, repdoc.Subreports[2].Name);

                        repdoc.SetDatabaseLogon(ConfigurationManager.AppSettings["DbUsuario"], ConfigurationManager.AppSettings["DbPassWord"]);     
                        crystalReportViewer1.ReportSource = repdoc;
                        crystalReportViewer1.Refresh();
                 }

                    // Si es menor a 0 es un preasiento , esto nos sirve para hacer previsualizaciones 
                    // de los Comprobantes. 
                    if (numero < 0)
                    {
                        repdoc.Load(archivoReporte);
                        // Valiables para el Reporte 
                        repdoc.SetParameterValue("@Id_Cliente", 0);
                        repdoc.SetParameterValue("@Desde", "01/01/2001");
                        repdoc.SetParameterValue("@Hasta", "01/01/2019");
                        repdoc.SetParameterValue("@Comp", "X");
                        // The negative number is turned into a positive voucher number, for
                        // example -125 becomes 125. Using it as both the lower and the upper bound
                        // selects that single voucher.
                        repdoc.SetParameterValue("@Numero_Desde", -1 * numero);
                        repdoc.SetParameterValue("@Numero_Hasta", -1 * numero);
                        repdoc.SetParameterValue("@Importe", string.Empty);
                        repdoc.SetParameterValue("@Id_Empresa", 1);                       
                        repdoc.SetDatabaseLogon(ConfigurationManager.AppSettings["DbUsuario"], ConfigurationManager.AppSettings["DbPassWord"]);
                        crystalReportViewer1.ReportSource = repdoc;
                        crystalReportViewer1.Refresh();
                    }         
                    // Verifica si hay en parametro para ver si se envia el mail o no.
                    // El Cuarto Parametro es el Nombre del PDF
                    if (_args.Length > 2 && numero != 0)
                    {
                        // By default the PDF is named after the number, so a preview of -125 is
                        // saved as "-125.PDF". A fourth argument replaces this name.
                        nombre_pdf = numero.ToString();

                        // Asunto del Email
                   
                        if (_args.Length > 3)
                        {
                            nombre_pdf = _args[3];
                            enviado = _args[3];
                            // The fourth argument is used as the PDF name, the text inside the
                            // body and the subject. Without it, the subject stays at its default
                            // and the body text stays empty.
                            Subject= enviado;
                           String bodymail = ConfigurationManager.AppSettings["EmailBody"];
                       
                            // A missing or empty EmailBody setting falls back to the built-in
                            // text. Otherwise the configured text is appended after the voucher
                            // name.
                            if (string.IsNullOrEmpty(bodymail))
                            {
                                cuerpo = "Se adjunta comprobante " + enviado + "  de acuerdo a lo normado por la Resolución General AFIP 3749/2015. <br />Se solicita confirmar la recepción del presente. <br /> Sin otro particular, saluda muy atte ";
                            }
                            else
                            {
                                cuerpo = "Se adjunta comprobante " + enviado + "  " + bodymail;
                            }
                   
                        }    
                  
                        string targetPath;
                        // Exporta el reporte a PDF en la carpeta fija de actualizaciones. 
                        targetPath = Path.Combine(@"c:\zaltano_update\", nombre_pdf + ".PDF");
                        // The export has to finish before the mail is built, because the
                        // attachment is read from this path. An existing file with the same name
                        // is overwritten.
                        repdoc.ExportToDisk(ExportFormatType.PortableDocFormat, targetPath);
                        // Envia el Email con el PDF adjunto.
                        string para = _args[2];
                        // An empty recipient skips the mail, and the form then stays open showing
                        // the report.
                        if (para != string.Empty)
                        {
                              // crea el Objeto Outlook 
                            Outlook.Application oApp = new Outlook.Application();
                            // Crea el mensaje 
                            Outlook.MailItem oMsg = (Outlook.MailItem)oApp.CreateItem(Outlook.OlItemType.olMailItem);
                            oMsg.Subject = Subject;
                            // Adjunta el archivo. 
                            oMsg.Attachments.Add(targetPath, Type.Missing, Type.Missing, Type.Missing);
                            oMsg.To = para;
                            // Only three arguments means cuerpo is still empty, so the body
                            // holds just the HTML wrapper.
                            oMsg.HTMLBody = "<html><body>" + cuerpo + " <strong> </strong> </body></html>";
                     
                            // Envia Email en Alta  
                            oMsg.Importance = Outlook.OlImportance.olImportanceHigh;                          
                            // Display to the user
                            oMsg.Display(false);
                         
                            // Only the exact value "1" sends the mail. A missing key gives null,
                            // so the draft is only displayed.
                            string opcion = ConfigurationManager.AppSettings["EnvioDirecto"];
                          

                            if (opcion == "1")
                            {
                                oMsg.Send();
                            }
                            // The form closes once the mail is drafted or sent. It does not wait
                            // for the user to act on the Outlook window, since Display(false)
                            // returns right away. It is closed after Load, which Mono needs.
                            BeginInvoke(new MethodInvoker(Close));
                        }
                    }
                }
            }
        }
    }
}
