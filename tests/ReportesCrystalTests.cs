/*
 * Tests of ReportesCrystal's Form1, started with arguments in the order report path, number,
 * recipient, PDF name. Each test resets the settings, then checks the parameters held by the stub
 * ReportDocument, the PDF in the export folder, and the .eml files that the Outlook stub drops
 * into Drafts or Outbox under the fresh working directory. Export paths come from the program's
 * own source, read once for the whole class.
 */
using System.IO;
using ReportesCrystal;
using Xunit;

public class ReportesCrystalTests
{
    static readonly string Exportados = Ayuda.Exportados("ReportesCrystal");

    // Prepara la carpeta de exportacion, como la tiene una instalacion, y arranca el formulario.
    static System.Windows.Forms.Form Abrir(string envio, string cuerpo, params string[] args)
    {
        Ayuda.Ajustes("ReportesCrystal", "EnvioDirecto", envio, "EmailBody", cuerpo);
        // If Exportados is absolute, Path.Combine returns it unchanged; if it is relative, the
        // folder is made inside the new working directory, where the program's relative exports
        // land.
        Directory.CreateDirectory(Path.Combine(Ayuda.Carpeta(), Exportados));
        return Ayuda.Mostrar(() => new Form1(args));
    }

    static string Borrador()
    {
        // The first file in Drafts is read, and tests that use it produce one draft. Legible is
        // needed because body and attachment may be base64-encoded in the .eml.
        return Ayuda.Legible(File.ReadAllText(Directory.GetFiles("Drafts")[0]));
    }

    [Fact]
    public void UnAsientoSeCargaConSusParametrosYLosDeLosSubreportes()
    {
        // With only report and number there is no recipient or name, and Carpeta is not called, so
        // the test runs in the directory the previous test left.
        Ayuda.Ajustes("ReportesCrystal", "DbUsuario", "contable");
        var reporte = Ayuda.Reporte_De(Ayuda.Mostrar(() => new Form1(new[] { Ayuda.Reporte, "125" })));

        Assert.Equal("Comprobante de Asiento", reporte.Name);
        Assert.Equal("contable", reporte.Usuario);
        Assert.Equal(1, reporte.Parametros["@Id_Empresa"]);
        Assert.Equal(125, reporte.Parametros["@N_AsientoGlobal"]);
        Assert.Equal(1, reporte.Parametros["@Flag_Terceros"]);
        Assert.Equal(0, reporte.Parametros["@Flag_Proforma"]);
        Assert.Equal(0, reporte.Parametros["@Flag_Rendicion"]);
        Assert.Empty(reporte.Subreports[0].Parametros);
        Assert.Equal(125, reporte.Subreports[1].Parametros["@N_AsientoGlobal"]);
        Assert.Equal(125, reporte.Subreports[2].Parametros["@N_AsientoGlobal"]);
    }

    [Fact]
    public void UnPreasientoUsaElNumeroSinSignoComoDesdeYHasta()
    {
        var reporte = Ayuda.Reporte_De(Abrir("0", "", Ayuda.Reporte, "-125"));

        Assert.Equal(125, reporte.Parametros["@Numero_Desde"]);
        Assert.Equal(125, reporte.Parametros["@Numero_Hasta"]);
        Assert.Equal("X", reporte.Parametros["@Comp"]);
        Assert.Equal(1, reporte.Parametros["@Id_Empresa"]);
        Assert.False(reporte.Parametros.ContainsKey("@N_AsientoGlobal"));
    }

    [Fact]
    public void UnNumeroQueNoEsNumeroNoCargaNada()
    {
        // Even with a recipient, a number that does not parse leaves ReportSource unset and writes
        // no draft.
        Assert.Null(Ayuda.Reporte_De(Abrir("0", "", Ayuda.Reporte, "abc", "a@x.y")));
        Assert.False(Directory.Exists("Drafts"));
    }

    [Fact]
    public void SinDestinatarioSoloExportaYLaVentanaQuedaAbierta()
    {
        var form = Abrir("0", "", Ayuda.Reporte, "125", "", "FAC-1");

        // The stub PDF writes each report line as "(text) '", so "(@N_AsientoGlobal = 125)"
        // matches the parameter line within its PDF string parentheses.
        Assert.Contains("(@N_AsientoGlobal = 125)", File.ReadAllText(Path.Combine(Exportados, "FAC-1.PDF")));
        Assert.False(Directory.Exists("Drafts"));
        // Still visible: without a recipient the form is not closed.
        Assert.True(form.Visible);
    }

    [Fact]
    public void ConDestinatarioDejaElBorradorConElPdfYCierra()
    {
        var form = Abrir("0", "", Ayuda.Reporte, "125", "a@x.y", "FAC-2");
        string correo = Borrador();

        Assert.True(File.Exists(Path.Combine(Exportados, "FAC-2.PDF")));
        Assert.Contains("To: a@x.y", correo);
        Assert.Contains("Subject: FAC-2", correo);
        Assert.Contains("Importance: high", correo);
        // Matched literally, including the double space after the name, with EmailBody set to an
        // empty value.
        Assert.Contains("Se adjunta comprobante FAC-2  de acuerdo a lo normado por la Resolución General AFIP 3749/2015.", correo);
        Assert.Contains("filename=FAC-2.PDF", correo);
        // The PDF's text is found in the draft because Legible decoded the base64 attachment part.
        Assert.Contains("(@N_AsientoGlobal = 125)", correo);
        // EnvioDirecto "0" means Send is not called, so Outbox never exists.
        Assert.False(Directory.Exists("Outbox"));
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void ConEnvioDirectoTambienLoEnvia()
    {
        Abrir("1", "", Ayuda.Reporte, "125", "a@x.y", "FAC-3");

        // With EnvioDirecto "1" the draft is still written once, and Send adds a copy in Outbox.
        Assert.Single(Directory.GetFiles("Drafts"));
        Assert.Contains("Subject: FAC-3", File.ReadAllText(Directory.GetFiles("Outbox")[0]));
    }

    [Fact]
    public void ElCuerpoConfiguradoSigueAlNombreDelComprobante()
    {
        Abrir("0", "Saludos de la empresa", Ayuda.Reporte, "125", "a@x.y", "FAC-4");

        Assert.Contains("Se adjunta comprobante FAC-4  Saludos de la empresa <strong>", Borrador());
    }

    [Fact]
    public void SinNombreElPdfLlevaElNumeroYElAsuntoPorDefecto()
    {
        Abrir("0", "", Ayuda.Reporte, "125", "a@x.y");

        // Without a fifth argument, the number names the PDF, giving "125.PDF".
        Assert.True(File.Exists(Path.Combine(Exportados, "125.PDF")));
        Assert.Contains("Subject: Comprobante Enviado", Borrador());
    }

    [Fact]
    public void ConMenosDeDosArgumentosNoAbreVentana()
    {
        // No Ajustes here, so settings left by the previous test remain; Main gets a single
        // argument.
        Ayuda.Carpeta();
        var mensajes = Ayuda.Ejecutar(() => Ayuda.Main(typeof(Form1).Assembly, Ayuda.Reporte));

        Assert.Empty(mensajes);
        Assert.Empty(System.Windows.Forms.Application.OpenForms);
    }
}
