using System;
using System.Windows.Forms;

namespace ReportesCrystal
{
    /// <summary>
    /// Entry point. Expected arguments: report path, entry number, optional recipient, optional PDF
    /// name. With fewer than two arguments no window is opened and the program just exits.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        /// 
        [STAThread]
        static void Main(string[] args)
        {
           
                // habilita los efectos
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

            // Se envia path_CR;ParametroReporte(Nro de Asiento)
            if (args.Length >= 2)
            {
                // The whole argument array is passed on, so Form1 reads positions 2 and 3 itself.
                Application.Run(new Form1(args));
            }
        }
    }
}
