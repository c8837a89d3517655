/*
 * Entry point: takes the bundle folder from the command line, checks that it exists, and runs the
 * SDMain window until it closes.
 */
using System;
using System.Windows.Forms;
using System.IO;


namespace Intermec.Application.SmartSystems.SSCreateSdCard
{
    using Application = System.Windows.Forms.Application;

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int i;
            string dirPath = "";

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // With no arguments, only the usage text is shown.
            if (args.Length < 1)
            {
                MessageBox.Show("Usage: SSCreateSDCard.exe <directory_path>\n" +
                    "\n" + "<directory path> -\tThe full path of the directory which\n" +
                    "\t\tcontains the software bundle that will be\n" +
                    "\t\ttransferred to the SD card." , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The arguments are joined back with single spaces, so an unquoted path containing
            // spaces, split into several arguments, is rebuilt; runs of spaces collapse to one.
            dirPath = args[0];
            for (i = 1; i < args.Length; i++)
                dirPath = dirPath + " " + args[i];

            DirectoryInfo arg0Dir = new DirectoryInfo(dirPath);
            if(!arg0Dir.Exists)
            {
                MessageBox.Show("Invalid directory. Check that the bundle is installed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // An ObjectDisposedException from the form is ignored, and any other error is
                // shown in a message box.
                Application.Run(new SDMain(dirPath));
            }
            catch(ObjectDisposedException)
            {
            }
            catch(Exception ex)
            {
                MessageBox.Show("An unknown error ocurred:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
