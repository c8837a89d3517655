using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Intermec.Application.SmartSystems.SSCreateSdCard;
using Xunit;

// FileHandler's Application.Exit closes every open form, and the store is one folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SSCreateSdCard.Tests
{
    using Application = System.Windows.Forms.Application;

    static class Ui
    {
        /// <summary>Runs the program's entry point, Program.Main, on a thread of its own.</summary>
        public static Thread Main(params string[] args)
        {
            // Under Mono, FileHandler's Application.Exit from its worker thread sometimes leaves
            // the program's UI thread waiting for a message that never comes.
            Thread program = new Thread(() => typeof(SDMain).Assembly.EntryPoint.Invoke(null, new object[] { args })) { IsBackground = true };
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            return program;
        }

        public static Form WaitForForm(Func<Form, bool> wanted)
        {
            for (int i = 0; i < 600; i++)
            {
                try
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(wanted);
                    if (form != null && form.IsHandleCreated)
                        return form;
                }
                catch (InvalidOperationException)
                {
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("No such window was opened.");
        }

        /// <summary>Closes the message box with this caption, as a click on OK does, and returns its message.</summary>
        public static string CloseBox(string caption)
        {
            Form box = WaitForForm(f => f.GetType().Name == "MessageBoxForm" && f.Text == caption);
            string message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke(new Action(box.Close));
            return message;
        }

        /// <summary>
        /// Runs a card job on FileHandler's WorkerThread, on a thread of its own as StartCreate
        /// runs it, and returns the messages of the boxes with these captions, in the order in
        /// which the job shows them.
        /// </summary>
        public static string Create(string card, string bundle, string platform, params string[] captions)
        {
            FileHandler handler = new FileHandler(new DirectoryInfo(card), new DirectoryInfo(bundle), platform);
            Thread worker = new Thread(handler.WorkerThread);
            worker.Start();
            string message = string.Join("\n", captions.Select(CloseBox));
            worker.Join();
            return message;
        }

        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A bundle for HW100 and HW200 (HW200 maps to PlatformB, whose card folder is
        /// "\Storage Card"), whose lists name app.cab, nk.bin, app.dat and app.inf, and whose
        /// UpgradeConfig.xml has a package for the device's RAM.
        /// </summary>
        public static string Bundle(string osFirmware = "")
        {
            string bundle = Folder();
            File.WriteAllText(bundle + "/SS_UpgradeServer.xml",
                "<SS_UpgradeServer><Targets><Target HardwareVersion=\"HW100\"/><TargetAlias HardwareVersion=\"HW200\"/></Targets>" + osFirmware +
                "<AdditionalFiles><File Name=\"app.cab\" DestDir=\"\\Windows\\\"/><File Name=\"nk.bin\" DestDir=\"\\\"/></AdditionalFiles>" +
                "<SupportFiles><File Name=\"app.dat\"/></SupportFiles><InfFile Name=\"app.inf\"/></SS_UpgradeServer>");
            File.WriteAllText(bundle + "/UpgradeConfig.xml",
                "<UpgradeConfig><Package Base=\"pkg.cab\" DestDir=\"RAM:Windows\\pkg.cab\"/><Files><File SourceDir=\"Files\\app.cab\" DestDir=\"\\Windows\\app.cab\"/></Files>" +
                "<FlashWriter Name=\"\\Windows\\flashwriter.exe\" CmdLine=\"/auto\"/></UpgradeConfig>");
            foreach (string name in new[] { "app.cab", "nk.bin", "app.dat", "app.inf", "eboot.nb0", "os.bin" })
                File.WriteAllText(bundle + "/" + name, name);
            return bundle;
        }

        public static void Sh(string command)
        {
            Process process = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false });
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
