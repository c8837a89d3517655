/*
 * Runs card jobs through Ui.Create against a temporary bundle and card folder and checks what ends
 * up on the card and which message boxes appear. xUnit builds a new instance for each test, so
 * each test gets a fresh bundle from Ui.Bundle and a card that already holds old files. Asserting
 * that the old files are gone shows the card was emptied; finding them still there shows nothing
 * was deleted. The cases cover a bundle with and without a transfer file, an OS upgrade, an image
 * folder, a destination under the system root and a card that is too small.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Intermec.Application.SmartSystems.SSCreateSdCard;
using Xunit;

namespace SSCreateSdCard.Tests
{
    public class CardTests
    {
        private readonly string bundle = Ui.Bundle();
        private readonly string card = Ui.Folder();

        /// <summary>
        /// The old file and folder are what let the tests tell an emptied card from a card left
        /// alone.
        /// </summary>
        public CardTests()
        {
            Directory.CreateDirectory(card + "/old");
            File.WriteAllText(card + "/old/old.txt", "old");
            File.WriteAllText(card + "/old.txt", "old");
        }

        [Fact]
        public void WithoutTransferFile_EmptiesTheCard_CopiesTheListsToItsRoot_AndWritesTransferFileAndAutoflash_OrFailsOnAMissingFile()
        {
            // Ui.Create closes one box per caption, so this run must show exactly one "Finished"
            // box.
            Assert.StartsWith("SD Card has been created on ", Ui.Create(card, bundle, "PlatformB", "Finished"));

            // This is an exact, ordinal-sorted listing, so the old files must be gone. app.cab and
            // nk.bin come from AdditionalFiles, app.dat from SupportFiles and app.inf from
            // InfFile.
            Assert.Equal(new[] { "_autoflash.lst", "_sstransferagent.xml", "app.cab", "app.dat", "app.inf", "nk.bin" },
                Directory.GetFileSystemEntries(card).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            XElement[] devices = XDocument.Load(card + "/_sstransferagent.xml").Root.Elements("Device").ToArray();
            // The devices appear in the reverse of the bundle's Targets order, HW200 first.
            Assert.Equal(new[] { "HW200", "HW100" }, devices.Select(d => (string)d.Attribute("Type")));
            foreach (XElement files in devices.Select(d => d.Element("Files")))
            {
                Assert.Equal(@"\Storage Card", (string)files.Attribute("SrcDir"));
                // The three names come from UpgradeConfig.xml's Package, Files/File and
                // FlashWriter entries, in that order.
                Assert.Equal(new[] { "pkg.cab", "app.cab", @"\flashwriter.exe" }, files.Elements("File").Select(f => (string)f.Attribute("DestName")));
                // The first File is pkg.cab, whose DestDir in UpgradeConfig.xml is
                // "RAM:Windows\pkg.cab"; it must come out as "\Windows\".
                Assert.Equal(@"\Windows\", (string)files.Element("File").Attribute("DestDir"));
                Assert.Equal("true", (string)files.Elements("File").Last().Attribute("Run"));
            }
            Assert.Equal("eboot.nb0\r\nnk.bin\r\n", File.ReadAllText(card + "/_autoflash.lst"));
            // No temporary copy of the transfer file may be left behind in the bundle.
            Assert.False(File.Exists(bundle + "/_sstransferagent.xml.new"));

            // With a listed file gone, the job shows two "Error" boxes.
            File.Delete(bundle + "/app.dat");
            Assert.StartsWith("Unknown file transfer error.", Ui.Create(card, bundle, "PlatformB", "Error", "Error"));
            string other = Ui.Bundle();
            // This bundle names app.inf as inf\app.inf. That file doesn't exist because Ui.Bundle
            // writes app.inf at the bundle root, so the job must fail the same way.
            File.WriteAllText(other + "/SS_UpgradeServer.xml", File.ReadAllText(other + "/SS_UpgradeServer.xml").Replace("\"app.inf\"", "\"inf\\app.inf\""));
            Assert.StartsWith("Unknown file transfer error.", Ui.Create(card, other, "PlatformB", "Error", "Error"));
        }

        [Fact]
        public void FindFiles_DropsALeadingStorageName_AndEndsAnAdditionalFilesWithoutFile()
        {
            File.WriteAllText(bundle + "/SS_UpgradeServer.xml",
                "<SS_UpgradeServer><OSFirmware><Package File=\"os.bin\" DestDir=\"SD Card\\Windows\\\"/></OSFirmware><AdditionalFiles/></SS_UpgradeServer>");

            // e[1] holds the destination path. A single entry shows that the leading "SD Card" is
            // dropped and that an empty AdditionalFiles adds nothing.
            Assert.Equal(new[] { @"\Windows\os.bin" }, new XmlHandler(bundle + "/UpgradeConfig.xml").FindFiles(bundle).Select(e => e[1]));
        }

        [Fact]
        public void WithTransferFile_FillsItsFolder_WritesItsCommands_AndCopiesTheInstaller()
        {
            // The bundle's own transfer file has one Device whose Files use "\Storage" as their
            // folder.
            File.WriteAllText(bundle + "/_sstransferagent.xml", "<Devices><Device><Files SrcDir=\"\\Storage\"/></Device></Devices>");

            Ui.Create(card, bundle, "PlatformA", "Finished");

            Assert.Equal("app.cab", File.ReadAllText(card + "/Storage/app.cab"));
            XElement[] devices = XDocument.Load(card + "/_sstransferagent.xml").Root.Elements("Device").ToArray();
            // The device from the bundle is kept, and a second device carrying the commands is
            // added after it.
            Assert.Equal(2, devices.Length);
            XElement commands = devices[1].Element("Commands");
            Assert.Equal(new[] { "Chain", "DeleteDir", "CopyDir", "SetRegKey" }, commands.Elements().Select(c => c.Name.LocalName));
            // The device-side card folder "\SD Card" is joined with the bundle's SrcDir.
            Assert.Equal(@"\SD Card\Storage", (string)commands.Element("CopyDir").Attribute("SrcDir"));
            Assert.Equal(@"\Storage", (string)commands.Element("SetRegKey").Attribute("Value"));
            // TrimEnd drops the trailing backslash that getSoftwareStoreDirectory adds, because
            // these paths are joined with "/".
            Assert.Equal(File.ReadAllText(SDMain.getSoftwareStoreDirectory().TrimEnd('\\') + "/clientcomponents/PlatformA/Installer.exe"), File.ReadAllText(card + "/Install.exe"));
        }

        [Fact]
        public void OsUpgrade_CopiesThePackages_AndTheInstaller_WithoutTransferFile()
        {
            // The OSFirmware package sends os.bin to the device's RAM.
            string osBundle = Ui.Bundle("<OSFirmware><Package File=\"os.bin\" DestDir=\"RAM:\\\"/></OSFirmware>");

            Ui.Create(card, osBundle, "PlatformA", "Finished");

            Assert.Equal("os.bin", File.ReadAllText(card + "/os.bin"));
            Assert.True(File.Exists(card + "/Install.exe"));
            // With an OS package and no transfer file in the bundle, the card gets no transfer
            // file either.
            Assert.False(File.Exists(card + "/_sstransferagent.xml"));
        }

        [Fact]
        public void ImageLocation_CopiesTheImageTreeAsItIs_AndRefusesAMissingFolder()
        {
            string image = Ui.Folder();
            Directory.CreateDirectory(image + "/sub");
            File.WriteAllText(image + "/a.txt", "a");
            File.WriteAllText(image + "/sub/b.txt", "b");
            // The trailing CRLF in the path file must be ignored.
            File.WriteAllText(bundle + "/imageLocation.sd", image + "\r\n");

            Ui.Create(card, bundle, "PlatformA", "Finished");

            // The card ends up as an exact copy of the image tree, subfolder included, with the
            // old files gone.
            Assert.Equal(new[] { "a.txt", "sub" }, Directory.GetFileSystemEntries(card).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("b", File.ReadAllText(card + "/sub/b.txt"));

            File.WriteAllText(bundle + "/imageLocation.sd", image + "/missing");
            Assert.StartsWith("An image path file is present, but it did not contain a valid image path.", Ui.Create(card, bundle, "PlatformA", "Error"));
            // Even though the job is refused, the card is left empty.
            Assert.Empty(Directory.GetFileSystemEntries(card));

            // An empty image folder is still accepted.
            File.WriteAllText(bundle + "/imageLocation.sd", Ui.Folder());
            Ui.Create(card, bundle, "PlatformA", "Finished");
        }

        [Fact]
        public void DestinationUnderSystemRoot_IsRefused_AndNothingIsDeleted()
        {
            string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
            // Setting SystemRoot to the card's parent puts the card under the system root for this
            // run only; the finally block restores it.
            Environment.SetEnvironmentVariable("SystemRoot", Path.GetDirectoryName(card));
            try
            {
                Ui.Create(card, bundle, "PlatformA", "Invalid Destination");
            }
            finally
            {
                Environment.SetEnvironmentVariable("SystemRoot", systemRoot);
            }
            Assert.True(File.Exists(card + "/old/old.txt"));
        }

        [Fact]
        public void CardWithoutRoom_IsRefused_AndFilesThatDontFitAreReported()
        {
            // Mounts a 2,048 KiB ext2 image with 16 inodes over the card folder, so the card runs
            // out of room after a few files. This needs sh, dd, mke2fs and mount rights.
            Ui.Sh("dd if=/dev/zero of=" + card + ".img bs=1k count=2048 2>/dev/null && mke2fs -q -N 16 " + card + ".img && mount -o loop " + card + ".img " + card);
            try
            {
                // The card has room for six files: six listed files fill it, and the autoflash
                // list, then seven files of an image, in a subfolder or at its root, don't fit.
                File.WriteAllText(bundle + "/SS_UpgradeServer.xml", File.ReadAllText(bundle + "/SS_UpgradeServer.xml").Replace("<SupportFiles>", "<SupportFiles><File Name=\"os.bin\"/><File Name=\"eboot.nb0\"/>"));
                // The autoflash failure shows an "Error" box, and the job then still shows
                // "Finished".
                Assert.StartsWith("Error creating autoflash.lst:", Ui.Create(card, bundle, "PlatformA", "Error", "Finished"));

                string image = Ui.Folder();
                File.WriteAllText(bundle + "/imageLocation.sd", image);
                foreach (string folder in new[] { image + "/sub/", image + "/" })
                {
                    Directory.CreateDirectory(folder);
                    for (int i = 0; i < 7; i++)
                        File.WriteAllText(folder + i, "");
                    Assert.StartsWith("Unknown file transfer error.", Ui.Create(card, bundle, "PlatformA", "Error", "Error"));
                }
                File.Delete(bundle + "/imageLocation.sd");

                // 2 << 20 is 2,097,152 bytes, the whole size of the card image, so this file can
                // never fit.
                File.WriteAllBytes(bundle + "/big.img", new byte[2 << 20]);

                Assert.Equal("SD Card does not have enough space\n for this transfer.", Ui.Create(card, bundle, "PlatformA", "Error"));
                // After refusing the job for lack of space, the card is left empty.
                Assert.Empty(Directory.GetFileSystemEntries(card));
            }
            finally
            {
                // Unmounting in finally keeps a failed assertion from leaving the loop mount in
                // place.
                Ui.Sh("umount " + card + " && rm " + card + ".img");
            }
        }
    }
}
