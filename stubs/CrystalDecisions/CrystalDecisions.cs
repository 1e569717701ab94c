// Stand-in for Crystal Reports (engine, export and viewer control): not the real product.
// A report file is plain text: the first line is the report's title, each further line names a subreport.
// No database is reached: the report shows the title, the parameter values it was given and the logon user.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using CrystalDecisions.CrystalReports.Engine;

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        PortableDocFormat
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        public string Name { get; private set; }
        public List<ReportDocument> Subreports { get; } = new List<ReportDocument>();
        public Dictionary<string, object> Parametros { get; } = new Dictionary<string, object>();
        public string Usuario { get; private set; }

        public void Load(string filename)
        {
            string[] lineas = File.ReadAllLines(filename);
            Name = lineas[0];
            Subreports.Clear();
            for (int i = 1; i < lineas.Length; i++)
            {
                Subreports.Add(new ReportDocument { Name = lineas[i] });
            }
        }

        public void SetParameterValue(string name, object val)
        {
            Parametros[name] = val;
        }

        public void SetParameterValue(string name, object val, string subreport)
        {
            Subreports.Find(s => s.Name == subreport).SetParameterValue(name, val);
        }

        /// <summary>
        /// The password is ignored and no logon takes place; only the user is kept, whereas Crystal
        /// Reports applies both to the report's database connection.
        /// </summary>
        public void SetDatabaseLogon(string user, string password)
        {
            Usuario = user;
        }

        // Las lineas que muestra el visor y que lleva el PDF.
        public List<string> Lineas()
        {
            var lineas = new List<string> { Name };
            foreach (var p in Parametros)
            {
                lineas.Add(p.Key + " = " + p.Value);
            }
            foreach (var s in Subreports)
            {
                foreach (var p in s.Parametros)
                {
                    lineas.Add(s.Name + ": " + p.Key + " = " + p.Value);
                }
            }
            lineas.Add("Usuario: " + Usuario);
            return lineas;
        }

        // Escribe un PDF minimo de una pagina con las lineas del reporte.
        public void ExportToDisk(CrystalDecisions.Shared.ExportFormatType formatType, string fileName)
        {
            // The formatType argument is ignored and a one-page PDF is always written, whereas
            // Crystal Reports writes the format that is asked for.
            var texto = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL");
            foreach (string l in Lineas())
            {
                texto.Append(" (" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '");
            }
            texto.Append(" ET");
            string[] objetos =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + texto.Length + " >>\nstream\n" + texto + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 0; i < objetos.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            pdf.Append(xref + "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
            File.WriteAllBytes(fileName, Encoding.GetEncoding(28591).GetBytes(pdf.ToString()));
        }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    public class CrystalReportViewer : System.Windows.Forms.Control
    {
        public int ActiveViewIndex { get; set; }
        public System.Windows.Forms.BorderStyle BorderStyle { get; set; }
        public bool DisplayGroupTree { get; set; }
        public string SelectionFormula { get; set; }
        public string ViewTimeSelectionFormula { get; set; }
        public object ReportSource { get; set; }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            var reporte = ReportSource as ReportDocument;
            if (reporte != null)
            {
                e.Graphics.DrawString(string.Join("\n", reporte.Lineas()), Font, Brushes.Black, 10, 10);
            }
        }
    }
}
