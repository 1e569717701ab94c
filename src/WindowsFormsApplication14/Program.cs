/*
 * Entry point that starts the report viewer form only when at least two command-line arguments are
 * given; otherwise it shows an error message and exits.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication14
{
    static class Program
    {
      
        [STAThread]
        static void Main(string[] args)
        {
 
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
           
            if (args.Length >= 2)
               
            {
                Application.Run(new Form1(args));
            }
            else
            {
                MessageBox.Show("Argumentos Incorrectos", "Visor de Reportes");
               
            }

        }
    }
}
