using System;
using System.IO;
using System.Windows.Forms;

namespace Intermec.Application.SmartSystems.SSCreateSdCard
{
    public partial class SDMain : Form
    {
        private String m_bundleDir;

        public SDMain(String bundleDir)
        {
            InitializeComponent();

            m_bundleDir = bundleDir;

            DeviceComboBox.Items.AddRange(XmlHandler.GetSupportedDevices(bundleDir + "\\SS_UpgradeServer.xml"));
            DeviceComboBox.SelectedIndex = 0;

            foreach (DriveInfo drive in DriveInfo.GetDrives())
                DestinationComboBox.Items.Add(drive.Name);
        }

        private void CreateButton_Click(object sender, EventArgs e)
        {
            // The destination is emptied before the bundle is written, so it must be a folder
            // that already exists.
            if (!Directory.Exists(DestinationComboBox.Text))
            {
                MessageBox.Show("Invalid destination. Check that the SD card is inserted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            String platform = XmlHandler.getPlatformFromOSName(m_bundleDir, (String)DeviceComboBox.SelectedItem);
            FileHandler fileHandler = new FileHandler(new DirectoryInfo(DestinationComboBox.Text), new DirectoryInfo(m_bundleDir), platform);

            Hide();
            fileHandler.StartCreate();
        }

        /// <summary>
        /// The program lives in the store's Tools\SSCreateSdCard\ folder, so the store is two
        /// levels above the folder that holds SSCreateSdCard.exe. The result ends with a backslash.
        /// </summary>
        public static string getSoftwareStoreDirectory()
        {
            return new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.FullName + "\\";
        }
    }
}
