/*
 * Shared helpers for the xUnit tests of both programs. The tests share process-wide state (the
 * current directory, the in-memory appSettings, the open forms and port 25), so parallel test runs
 * are switched off for the assembly. A test usually calls Carpeta for a fresh working directory
 * and Ajustes to reset the program's settings. It then calls Mostrar or Ejecutar to run the form
 * or Main, while a timer closes message box forms and collects their texts. Reporte_De and Legible
 * then expose what the program produced, and ServidorSmtp records one SMTP conversation on the
 * loopback address.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Lo que comparten las pruebas de los dos programas.
static class Ayuda
{
    public static readonly string Reporte = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Comprobante.rpt");

    // La carpeta fija de exportacion que nombra el Form1.cs del programa.
    public static string Exportados(string programa, [CallerFilePath] string aqui = "")
    {
        // CallerFilePath gives this source file's build-time path, so the program's Form1.cs is
        // looked up in ../src/<programa>/ next to the tests folder, and that source tree must be
        // present where the tests run.
        string fuente = File.ReadAllText(Path.Combine(Path.GetDirectoryName(aqui), "..", "src", programa, "Form1.cs"));
        // The export folder is taken from the first verbatim string given as Path.Combine's first
        // argument; for example, Path.Combine(@"Salida", nombre) yields Salida.
        return Regex.Match(fuente, @"Path\.Combine\(@""([^""]*)""").Groups[1].Value;
    }

    // Una carpeta de trabajo nueva, como la de quien arranca el programa.
    public static string Carpeta()
    {
        // A new Guid per call keeps one test's Drafts, Outbox and exported PDFs out of the next
        // test's relative paths.
        string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(carpeta);
        Environment.CurrentDirectory = carpeta;
        // The list is copied first because closing a form removes it from OpenForms while the loop
        // runs; this also clears forms a previous test left open.
        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
        {
            f.Close();
        }
        return carpeta;
    }

    // Pone los ajustes del App.config del programa, con los cambios dados en pares clave, valor.
    public static void Ajustes(string programa, params string[] cambios)
    {
        var origen = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, programa + ".exe.config") }, ConfigurationUserLevel.None);
        // Mono lee la configuracion una vez y no la vuelve a leer: se cambian sus ajustes en memoria.
        var sistema = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // These are the AppSettings of the configuration object held by that private field, so
        // edits here change what later reads see without any reload.
        var ajustes = ((Configuration)sistema.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sistema)).AppSettings.Settings;
        // Clearing first drops overrides left by an earlier test before the program's own config
        // file values are copied in.
        ajustes.Clear();
        foreach (KeyValueConfigurationElement a in origen.AppSettings.Settings)
        {
            ajustes.Add(a.Key, a.Value);
        }
        // The changes come as key, value pairs, so ("EnvioDirecto", "1", "EmailBody", "") sets two
        // keys; an odd count throws IndexOutOfRangeException at cambios[i + 1].
        for (int i = 0; i < cambios.Length; i += 2)
        {
            // Removing the key first makes the given pair replace the entry loaded from the file.
            ajustes.Remove(cambios[i]);
            ajustes.Add(cambios[i], cambios[i + 1]);
        }
    }

    // Ejecuta la accion cerrando los cuadros de mensaje que abra; devuelve sus textos.
    public static List<string> Ejecutar(Action accion)
    {
        var mensajes = new List<string>();
        // A Windows Forms timer ticks on the UI thread through the message loop, so ticks come
        // only while messages are pumped, as in a modal box's own loop or in DoEvents below.
        using (var reloj = new System.Windows.Forms.Timer { Interval = 100 })
        {
            reloj.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Only forms that carry a private msgbox_text field are read and closed; any
                    // other form stays open for the test to inspect.
                    var texto = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (texto != null)
                    {
                        mensajes.Add((string)texto.GetValue(f));
                        f.Close();
                    }
                }
            };
            reloj.Start();
            accion();
            // After the action returns, messages are pumped for about 100 ms (5 × 20 ms), so
            // pending ticks and closes run before the timer is disposed.
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
        return mensajes;
    }

    // Muestra el formulario como lo hace Program.Main, para que corra su Load.
    public static Form Mostrar(Func<Form> crear, List<string> mensajes = null)
    {
        Form form = null;
        // The form is created and shown inside Ejecutar, so its Load runs and any message boxes it
        // raises are closed instead of blocking the test.
        var vistos = Ejecutar(() => { form = crear(); form.Show(); });
        mensajes?.AddRange(vistos);
        return form;
    }

    public static void Main(Assembly programa, params string[] args)
    {
        // The args array is passed as the entry point's single string[] parameter.
        programa.EntryPoint.Invoke(null, new object[] { args });
    }

    public static ReportDocument Reporte_De(Form form)
    {
        // The viewer is expected to be the form's first control; when the program never set
        // ReportSource, the cast yields null, which tests assert for rejected input.
        return (ReportDocument)((CrystalDecisions.Windows.Forms.CrystalReportViewer)form.Controls[0]).ReportSource;
    }

    // El texto de un mensaje MIME con sus partes en base64 ya decodificadas.
    public static string Legible(string mime)
    {
        // The decoded text is appended after the untouched original, so a search can match raw
        // headers or decoded parts.
        var texto = new StringBuilder(mime);
        // A match is one or more consecutive lines made only of base64 characters; for example,
        // the line "SGk=" decodes to "Hi".
        foreach (Match m in Regex.Matches(mime, @"(?m)(^[A-Za-z0-9+/=]+\r?\n)+"))
        {
            try
            {
                // Runs that are not valid base64, such as a single header word whose length is not
                // a multiple of four, throw FormatException and are skipped.
                texto.Append(Encoding.UTF8.GetString(Convert.FromBase64String(m.Value)));
            }
            catch (FormatException)
            {
            }
        }
        return texto.ToString();
    }
}

// Un servidor SMTP minimo en 127.0.0.1:25 que guarda todo lo que recibe.
class ServidorSmtp : IDisposable
{
    readonly TcpListener escucha = new TcpListener(IPAddress.Loopback, 25);
    readonly StringBuilder recibido = new StringBuilder();

    public ServidorSmtp()
    {
        escucha.Start();
        // Background thread, so a connection that never comes does not keep the test process
        // alive.
        new Thread(Atender) { IsBackground = true }.Start();
    }

    public string Recibido
    {
        // Locked because the listener thread appends while a test reads.
        get { lock (recibido) return recibido.ToString(); }
    }

    /// <summary>
    /// Accepts a single client and records every line it sends, data included. It answers 220 on
    /// connect, 354 to DATA, 250 to the lone "." that ends the data, 221 to QUIT and 250 to any
    /// other command.
    /// </summary>
    void Atender()
    {
        try
        {
            using (var cliente = escucha.AcceptTcpClient())
            {
                var lector = new StreamReader(cliente.GetStream());
                var escritor = new StreamWriter(cliente.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                escritor.WriteLine("220 listo");
                bool datos = false;
                string linea;
                // ReadLine returns null when the client closes, which ends the conversation and
                // the thread.
                while ((linea = lector.ReadLine()) != null)
                {
                    lock (recibido) recibido.Append(linea + "\n");
                    if (datos)
                    {
                        datos = linea != ".";
                        if (!datos) escritor.WriteLine("250 ok");
                        continue;
                    }
                    datos = linea.StartsWith("DATA");
                    escritor.WriteLine(datos ? "354 siga" : linea.StartsWith("QUIT") ? "221 chau" : "250 ok");
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public void Dispose()
    {
        // Stopping the listener makes a still-blocked AcceptTcpClient throw, which the catch in
        // Atender swallows.
        escucha.Stop();
    }
}
