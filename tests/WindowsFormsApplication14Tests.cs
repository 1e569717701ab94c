/*
 * Tests of WindowsFormsApplication14's Form1, whose arguments add a company id and a company
 * subfolder after the report path, number, recipient and name. The TipoServidor setting selects
 * how mail leaves. "POP" sends over SMTP to localhost, observed with ServidorSmtp; "THUNDERBIRD"
 * launches a command whose arguments are read from a file; any other value opens the PDF with
 * xdg-open, replaced by a script. Message box texts are collected through Mostrar to check what
 * the user would be told.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WindowsFormsApplication14;
using Xunit;

public class WindowsFormsApplication14Tests
{
    static readonly string Exportados = Ayuda.Exportados("WindowsFormsApplication14");

    /// <summary>
    /// Unlike the other program's helper, this one neither makes a working directory nor creates
    /// the export folder, so callers run Carpeta first.
    /// </summary>
    static System.Windows.Forms.Form Abrir(string servidor, List<string> mensajes, params string[] args)
    {
        Ayuda.Ajustes("WindowsFormsApplication14", "TipoServidor", servidor);
        return Ayuda.Mostrar(() => new Form1(args), mensajes);
    }

    [Fact]
    public void UnAsientoDeLaEmpresaSeCargaYSeExportaEnSuCarpeta()
    {
        Ayuda.Carpeta();
        Ayuda.Ajustes("WindowsFormsApplication14", "DbUsuario", "contable");
        // Arguments: report, number 125, no recipient, name FAC-1, company 7, subfolder EMPRESA7;
        // the PDF is expected at Exportados/EMPRESA7/FAC-1.PDF.
        var form = Ayuda.Mostrar(() => new Form1(new[] { Ayuda.Reporte, "125", "", "FAC-1", "7", "EMPRESA7" }));
        var reporte = Ayuda.Reporte_De(form);

        Assert.Equal(7, reporte.Parametros["@Id_Empresa"]);
        Assert.Equal(125, reporte.Parametros["@N_AsientoGlobal"]);
        Assert.Equal(1, reporte.Parametros["@Flag_Terceros"]);
        Assert.Equal(125, reporte.Subreports[1].Parametros["@N_AsientoGlobal"]);
        Assert.Equal(125, reporte.Subreports[2].Parametros["@N_AsientoGlobal"]);
        // "Usuario: contable" is the stub's last PDF line, so this shows the DbUsuario setting
        // reached SetDatabaseLogon.
        Assert.Contains("(Usuario: contable)", File.ReadAllText(Path.Combine(Exportados, "EMPRESA7", "FAC-1.PDF")));
        Assert.True(form.Visible);
    }

    [Fact]
    public void UnPreasientoUsaElNumeroSinSignoYLaEmpresaPorDefecto()
    {
        Ayuda.Carpeta();
        var reporte = Ayuda.Reporte_De(Abrir("POP", null, Ayuda.Reporte, "-125"));

        Assert.Equal(125, reporte.Parametros["@Numero_Desde"]);
        Assert.Equal(125, reporte.Parametros["@Numero_Hasta"]);
        Assert.Equal(1, reporte.Parametros["@Id_Empresa"]);
        Assert.False(Directory.Exists(Exportados));
    }

    [Fact]
    public void UnNumeroQueNoEsNumeroOCeroNoCargaNiExporta()
    {
        Ayuda.Carpeta();
        Assert.Null(Ayuda.Reporte_De(Abrir("POP", null, Ayuda.Reporte, "abc", "")));
        // Zero is rejected like text, even with a recipient.
        Assert.Null(Ayuda.Reporte_De(Abrir("POP", null, Ayuda.Reporte, "0", "a@x.y")));
        Assert.False(Directory.Exists(Exportados));
    }

    [Fact]
    public void PorSmtpLlegaATodosLosDestinatariosConLaFirmaYElPdf()
    {
        Ayuda.Carpeta();
        // The signature file lives in the working directory; per the expectation below, "é"
        // becomes "&eacute;" and the CRLF becomes "<br />" in the HTML body.
        File.WriteAllText("Firma.txt", "José Muñoz\r\nAdministración");
        var mensajes = new List<string>();
        // The server must listen before the form starts, so the program's connection to port 25 is
        // accepted; disposal stops the listener.
        using (var servidor = new ServidorSmtp())
        {
            var form = Abrir("POP", mensajes, Ayuda.Reporte, "125", "a@x.y; b@x.y", "FAC-2");
            string correo = Ayuda.Legible(servidor.Recibido);

            Assert.Contains("smtpServer:localhost", mensajes[0]);
            Assert.Contains("RCPT TO:<a@x.y>", correo);
            Assert.Contains("RCPT TO:<b@x.y>", correo);
            Assert.Contains("Subject: FAC-2", correo);
            Assert.Contains("Se adjunta comprobante FAC-2  de acuerdo a lo normado", correo);
            Assert.Contains("Jos&eacute; Mu&ntilde;oz<br />Administraci&oacute;n", correo);
            Assert.Contains("filename=FAC-2.PDF", correo);
            Assert.True(form.IsDisposed);
        }
    }

    [Fact]
    public void UnPuntoYComaAlFinalSeInformaYNoSeEnvia()
    {
        Ayuda.Carpeta();
        var mensajes = new List<string>();
        using (var servidor = new ServidorSmtp())
        {
            Abrir("POP", mensajes, Ayuda.Reporte, "125", "a@x.y;", "FAC-3");

            // A trailing semicolon produces two message boxes, and no DATA reaches the server, so
            // no message body is sent.
            Assert.Equal(2, mensajes.Count);
            Assert.DoesNotContain("DATA", servidor.Recibido);
        }
    }

    [Fact]
    public void ThunderbirdRedactaConDestinatarioCuerpoAsuntoYAdjunto()
    {
        Ayuda.Carpeta();
        var form = Abrir("THUNDERBIRD", null, Ayuda.Reporte, "125", "a@x.y", "FAC-4");
        string orden = Esperar("thunderbird.args");

        Assert.Contains("-compose\nto=a@x.y,body=Se adjunta comprobante FAC-4 ", orden);
        Assert.Contains(",subject=FAC-4,attachment=" + Path.Combine(Exportados, "FAC-4.PDF"), orden);
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void OtroServidorAbreElPdfConElProgramaPorDefecto()
    {
        string carpeta = Ayuda.Carpeta();
        // The script records its arguments; echo "$@" prints them space-separated with a newline,
        // hence the "<path>\n" expected below.
        File.WriteAllText("xdg-open", "#!/bin/sh\necho \"$@\" > xdg-open.args\n");
        // The ':' separator puts the working directory first on the Unix PATH, so the program's
        // xdg-open resolves to the script; the change stays for later tests in the process.
        Environment.SetEnvironmentVariable("PATH", carpeta + ":" + Environment.GetEnvironmentVariable("PATH"));
        // The script needs the execute bit, and WaitForExit makes sure it is set before the form
        // starts.
        System.Diagnostics.Process.Start("chmod", "+x xdg-open").WaitForExit();
        var form = Abrir("", null, Ayuda.Reporte, "125", "a@x.y");

        Assert.Equal(Path.Combine(Exportados, "125.PDF") + "\n", Esperar("xdg-open.args"));
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void ConElArchivoDeDepuracionMuestraLosArgumentos()
    {
        Ayuda.Carpeta();
        // An empty aprepviewCS.deb in the working directory enables the extra boxes: "Debug =
        // Verdadero", then each argument as "\n\r [i]value".
        File.WriteAllText("aprepviewCS.deb", "");
        var mensajes = new List<string>();
        Abrir("POP", mensajes, Ayuda.Reporte, "abc");

        Assert.Equal(new[] { "Debug = Verdadero", "\n\r [0]" + Ayuda.Reporte + "\n\r [1]abc" }, mensajes);
    }

    [Fact]
    public void ConMenosDeDosArgumentosAvisaQueSonIncorrectos()
    {
        Ayuda.Carpeta();
        // A single argument is reported here as "Argumentos Incorrectos", unlike ReportesCrystal,
        // which shows nothing.
        var mensajes = Ayuda.Ejecutar(() => Ayuda.Main(typeof(Form1).Assembly, Ayuda.Reporte));

        Assert.Equal(new[] { "Argumentos Incorrectos" }, mensajes);
    }

    // Espera a que el programa iniciado escriba el archivo.
    static string Esperar(string archivo)
    {
        // Polls up to 50 × 100 ms, about 5 seconds. If the file never appears, ReadAllText throws
        // FileNotFoundException and the test fails; the extra 100 ms gives the writer time to
        // finish.
        for (int i = 0; i < 50 && !File.Exists(archivo); i++)
        {
            Thread.Sleep(100);
        }
        Thread.Sleep(100);
        return File.ReadAllText(archivo);
    }
}
