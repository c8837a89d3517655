/*
 * Starts the program through its entry point on its own STA thread and drives its windows with the
 * Ui helpers. It checks that bad arguments end the program after an error box, and that the main
 * form lists the devices, refuses a missing destination and creates the card.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Intermec.Application.SmartSystems.SSCreateSdCard;
using Xunit;

namespace SSCreateSdCard.Tests
{
    using Application = System.Windows.Forms.Application;

    public class ProgramTests
    {
        [Fact]
        public void Main_RefusesNoArgumentAndAMissingFolder_WithoutAWindow()
        {
            Thread program = Ui.Main();
            Assert.StartsWith("Usage: SSCreateSDCard.exe <directory_path>", Ui.CloseBox("Error"));
            // The program must end once the box is closed, without opening its main window.
            Assert.True(program.Join(5000));

            program = Ui.Main(Path.Combine(Ui.Folder(), "missing"));
            Assert.Equal("Invalid directory. Check that the bundle is installed.", Ui.CloseBox("Error"));
            Assert.True(program.Join(5000));
        }

        [Fact]
        public void MainWindow_ListsTheDevices_RefusesAMissingDestination_AndCreatesTheCard()
        {
            string bundle = Ui.Bundle();
            string card = Ui.Folder();
            Ui.Main(bundle);
            Form main = Ui.WaitForForm(f => f is SDMain);
            ComboBox devices = (ComboBox)main.Controls["DeviceComboBox"];
            Control destination = main.Controls["DestinationComboBox"];
            Button create = (Button)main.Controls["CreateButton"];

            // The controls belong to the form's thread, so they are read and set through Invoke.
            main.Invoke(new Action(() =>
            {
                // The list follows the bundle's Targets order, and the constructor selects the
                // first device.
                Assert.Equal(new object[] { "HW100", "HW200" }, devices.Items.Cast<object>());
                Assert.Equal("HW100", devices.SelectedItem);
                destination.Text = Path.Combine(card, "missing");
            }));
            // BeginInvoke is used because the click shows a modal box; Invoke would block until
            // that box closed, and CloseBox could never run.
            main.BeginInvoke(new Action(create.PerformClick));
            Assert.Equal("Invalid destination. Check that the SD card is inserted.", Ui.CloseBox("Error"));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is FileHandler);
            // The form stays visible, since it hides only after the destination passes the check.
            Assert.True(main.Visible);

            main.Invoke(new Action(() => destination.Text = card));
            main.BeginInvoke(new Action(create.PerformClick));
            Assert.Equal("SD Card has been created on " + card, Ui.CloseBox("Finished"));
            Assert.Equal("app.cab", File.ReadAllText(card + "/app.cab"));
        }
    }
}
