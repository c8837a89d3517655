/*
 * Reads an SS_UpgradeServer.xml bundle manifest and related XML files to produce lists of
 * source/destination file pairs for a storage card, and writes a _sstransferagent.xml.new transfer
 * description for devices. FindFiles walks the manifest section by section with forward-only
 * readers, reopening the file whenever a search runs off the end, and FormatForSend then prefixes
 * each destination with a drive. Static lookups match OS names and platform names through
 * extName.xml under the software store directory. CreateSSTransferXml and writeRequired share the
 * static writer m_txtWriter, so writeRequired only produces valid output while CreateSSTransferXml
 * has a Files element open.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Intermec.Application.SmartSystems.SSCreateSdCard
{
    /// <summary>
    /// CreateSSTransferXml returns Failure when the manifest has a Package after OSFirmware,
    /// AlreadyExists when _sstransferagent.xml is already in the bundle (Commands are written), and
    /// DoesNotExist otherwise (File lists are written).
    /// </summary>
    public enum SSTA { Failure, AlreadyExists, DoesNotExist, Success };

    public class XmlHandler
    {
        /// <summary>
        /// Reassigned by every pass of FindFiles, so each section search starts from a reader it
        /// created itself.
        /// </summary>
        private XmlTextReader m_txtReader;
        /// <summary>
        /// Built once, when the class is first initialized, from the software store directory;
        /// getStorageName reads it.
        /// </summary>
        private static String EXT_STORAGE_MAP = SDMain.getSoftwareStoreDirectory() + "clientcomponents\\extName.xml";
        /// <summary>
        /// Static, so it holds one document at a time; CreateSSTransferXml opens and closes it and
        /// writeRequired writes into it in between.
        /// </summary>
        private static XmlTextWriter m_txtWriter = null;

        /// <summary>
        /// Every reader in this class is made here; a null XmlResolver keeps the reader from
        /// resolving external resources such as DTDs.
        /// </summary>
        private static XmlTextReader CreateReader(String path)
        {
            XmlTextReader reader = new XmlTextReader(path);
            reader.XmlResolver = null;
            return reader;
        }

        #region XmlHandler
        /// <summary>
        /// On failure the user sees a message and m_txtReader stays null; FindFiles assigns its own
        /// reader before reading.
        /// </summary>
        public XmlHandler(String file)
        {
            try
            {
                m_txtReader = CreateReader(file);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not create XML reader - " + e.Message);
            }
        }
        #endregion

        #region FindFiles
        //Returns: list of source/destination pairs
        public List<String[]> FindFiles(String bundleDirPath)
        {
            String dataRoot;
            String srcFileAbs, destFileAbs, tempEntry;
            String[] entry;
            // Each entry is a two-element array: index 0 is the absolute source path, index 1 the
            // destination path on the card.
            List<String[]> fileList = new List<String[]>();

            // Check to see if it looks like a winceice build
            try
            {
                m_txtReader = CreateReader(bundleDirPath + @"\ss_upgradeserver.xml");
            }
            catch (Exception)
            {
                MessageBox.Show("Could not find SS_UpgradeServer.xml");
                return null;
            }

            // With whitespace dropped, Read steps straight from one element to the next sibling,
            // comment or end element, which the loop conditions below test on.
            m_txtReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
            // DataRoot's text is the base for every source path. When it is missing the reader has
            // reached the end, so the manifest is reopened and the bundle directory serves as
            // root.
            if (m_txtReader.ReadToFollowing("DataRoot"))
                dataRoot = m_txtReader.ReadString();
            else
            {
                dataRoot = bundleDirPath;
                m_txtReader = CreateReader(bundleDirPath + @"\ss_upgradeserver.xml");
                m_txtReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
            }

            //always add any OS files first
            if (m_txtReader.ReadToFollowing("OSFirmware"))
            {
                // Lands on the first Package. With self-closing Package elements, each Read moves
                // to the next sibling, and the loop ends at the first end element, normally the
                // close of OSFirmware.
                m_txtReader.ReadToFollowing("Package");
                while (!m_txtReader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    if (m_txtReader.NodeType.Equals(XmlNodeType.Comment))
                        m_txtReader.Read(); //ignore xml comments
                    else
                    {
                        srcFileAbs = dataRoot + "\\" + m_txtReader.GetAttribute("File");
                        // The case-sensitive Replace only matches "SD CARD" exactly; the lowercase
                        // checks below remove one occurrence of "sd card" (7 chars) or "sdmmc
                        // disk" (10 chars) in any casing. Example: DestDir "SD Card\Startup\" with
                        // File "os\nk.bin" gives "\Startup\nk.bin".
                        destFileAbs = m_txtReader.GetAttribute("DestDir").Replace("RAM:", "\\");
                        destFileAbs = destFileAbs.Replace("SD CARD", "");

                        // remove Storage Name for all other fusion versions
                        if (destFileAbs.ToLower().IndexOf("sd card") >= 0)
                            destFileAbs = destFileAbs.Remove(destFileAbs.ToLower().IndexOf("sd card"), 7);
                        if (destFileAbs.ToLower().IndexOf("sdmmc disk") >= 0)
                            destFileAbs = destFileAbs.Remove(destFileAbs.ToLower().IndexOf("sdmmc disk"), 10);

                        // tack on the filename
                        tempEntry = m_txtReader.GetAttribute("File");
                        // LastIndexOf returns -1 when there is no backslash, so the +1 keeps the
                        // whole name.
                        destFileAbs = destFileAbs + tempEntry.Substring(tempEntry.LastIndexOf("\\") + 1);

                        //replace double slashes for UNC extra engine
                        srcFileAbs = srcFileAbs.Replace(@"\\", @"\");

                        try
                        {
                            entry = new String[2];
                            entry[0] = srcFileAbs;
                            entry[1] = destFileAbs;
                            fileList.Add(entry);
                        }
                        catch (ArgumentException)
                        {
                            // Abort exits the application and aborts the thread. Retry continues
                            // the loop without calling Read, so the same node is handled again.
                            // Ignore, the default, falls through to Read.
                            DialogResult result = MessageBox.Show("A duplicate file was found:\n\t" + srcFileAbs, "Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button3);
                            if (result == DialogResult.Abort)
                            {
                                System.Windows.Forms.Application.Exit();
                                Thread.CurrentThread.Abort();
                            }
                            else if (result == DialogResult.Retry)
                                continue;
                        }
                        // Moves to the next sibling Package, comment or end element.
                        m_txtReader.Read();
                    }
                }
            }
            else
            {
                // The reader is reopened only on a miss. When OSFirmware is found, the
                // AdditionalFiles search continues forward from there, so AdditionalFiles is only
                // found if it comes after OSFirmware; the same holds for SupportFiles.
                m_txtReader = CreateReader(bundleDirPath + @"\ss_upgradeserver.xml");
                m_txtReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
            }

            //now add any Additional files
            if (m_txtReader.ReadToFollowing("AdditionalFiles"))
            {
                m_txtReader.ReadToFollowing("File");
                while (!m_txtReader.NodeType.Equals(XmlNodeType.EndElement) && !m_txtReader.NodeType.Equals(XmlNodeType.None))
                {
                    if (m_txtReader.NodeType.Equals(XmlNodeType.Comment))
                        m_txtReader.Read(); //ignore xml comments
                    else
                    {
                        // Example: Name "apps\a.cab" with DestDir "\Windows\" gives destination
                        // "\Windows\\a.cab", which the collapse below turns into "\Windows\a.cab".
                        srcFileAbs = dataRoot + "\\" + m_txtReader.GetAttribute("Name");
                        srcFileAbs = srcFileAbs.Replace(@"\\", @"\");
                        destFileAbs = m_txtReader.GetAttribute("DestDir") + "\\" + srcFileAbs.Substring(srcFileAbs.LastIndexOf("\\") + 1);
                        destFileAbs = destFileAbs.Replace(@"\\", @"\");

                        entry = new String[2];
                        entry[0] = srcFileAbs;
                        entry[1] = destFileAbs;
                        fileList.Add(entry);
                        m_txtReader.Read();
                    }
                }
            }
            else
            {
                // Reopened so the SupportFiles search can still find its element after a miss on
                // AdditionalFiles.
                m_txtReader = CreateReader(bundleDirPath + @"\ss_upgradeserver.xml");
                m_txtReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
            }

            //prepare for .DAT files
            if (m_txtReader.ReadToFollowing("SupportFiles"))
            {
                m_txtReader.ReadToFollowing("File");
                // Like the AdditionalFiles loop, and unlike the OSFirmware one, this one also stops
                // at end of input. That matters when SupportFiles has no File child and the reader
                // runs off the document.
                while (!m_txtReader.NodeType.Equals(XmlNodeType.EndElement) && !m_txtReader.NodeType.Equals(XmlNodeType.None))
                {
                    if (m_txtReader.NodeType.Equals(XmlNodeType.Comment))
                        m_txtReader.Read(); //ignore xml comments
                    else
                    {
                        srcFileAbs = dataRoot + "\\" + m_txtReader.GetAttribute("Name");
                        srcFileAbs = srcFileAbs.Replace(@"\\", @"\");
                        // Support files are placed in the card root under their bare file name,
                        // whatever folder they had in the bundle.
                        destFileAbs = @"\" + srcFileAbs.Substring(srcFileAbs.LastIndexOf("\\") + 1);

                        entry = new String[2];
                        entry[0] = srcFileAbs;
                        entry[1] = destFileAbs;
                        fileList.Add(entry);
                        m_txtReader.Read();
                    }
                }
            }

            //prepare for .inf file
            m_txtReader = CreateReader(bundleDirPath + @"\ss_upgradeserver.xml");
            // A fresh reader searches from the start whatever the earlier passes consumed. Only
            // the first InfFile is taken, and only its attribute is read, so whitespace handling
            // does not matter here.
            if (m_txtReader.ReadToFollowing("InfFile"))
            {
                srcFileAbs = dataRoot + "\\" + m_txtReader.GetAttribute("Name");
                srcFileAbs = srcFileAbs.Replace(@"\\", @"\");
                destFileAbs = @"\" + srcFileAbs.Substring(srcFileAbs.LastIndexOf("\\") + 1); //put .inf in \\ root

                entry = new String[2];
                entry[0] = srcFileAbs;
                entry[1] = destFileAbs;
                fileList.Add(entry);
                m_txtReader.Read();
            }

            // Null is returned only when the first reader could not be created; otherwise the list
            // may be empty.
            return fileList;
        }
        #endregion

        #region FormatForSend
        //pushes the file from \\storage to drive
        public List<String[]> FormatForSend(List<String[]> files, String drive)
        {
            // Builds a new list and leaves the input entries unchanged. Example: drive "E:" and
            // destination "\Windows\a.cab" give "E:\\Windows\a.cab", because a backslash is always
            // inserted between the two.
            List<String[]> srcNdest = new List<String[]>();
            for (int i = 0; i < files.Count; i++)
            {
                String[] entry = new String[2];
                entry[0] = files[i][0];
                entry[1] = drive + @"\" + files[i][1];
                srcNdest.Add(entry);
            }
            return srcNdest;
        }
        #endregion

        #region GetSupportedDevices
        /// <summary>
        /// Collects HardwareVersion from every TargetAlias, then from the first Target only, and
        /// sorts with the default string comparer. A missing attribute adds a null entry.
        /// </summary>
        public static String[] GetSupportedDevices(String ss_upgradeserver_path)
        {
            XmlTextReader ss_upgradeserver = null;
            List<String> hwVerList = new List<String>();

            try
            {
                ss_upgradeserver = CreateReader(ss_upgradeserver_path);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show(ss_upgradeserver_path + " not found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }

            while (ss_upgradeserver.ReadToFollowing("TargetAlias"))
                hwVerList.Add(ss_upgradeserver.GetAttribute("HardwareVersion"));
            ss_upgradeserver = CreateReader(ss_upgradeserver_path);
            // ReadToFollowing matches whole names, so this search skips TargetAlias elements and
            // finds a true Target; a new reader is needed because the loop above read to the end.
            ss_upgradeserver.ReadToFollowing("Target");
            hwVerList.Add(ss_upgradeserver.GetAttribute("HardwareVersion"));

            hwVerList.Sort();
            return hwVerList.ToArray();
        }
        #endregion
        #region getPlatformFromOSName
        /// <summary>
        /// Scans Map elements in document order and returns the PlatformName of the first one whose
        /// OSName matches exactly, case included; null when nothing matches or the file cannot be
        /// opened.
        /// </summary>
        public static String getPlatformFromOSName(String bundleDir, String osName)
        {
            XmlTextReader extReader = null;
            try
            {
                extReader = CreateReader(SDMain.getSoftwareStoreDirectory() + @"ClientComponents\extName.xml");
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("extName.xml not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            while (extReader.ReadToFollowing("Map"))
            {
                if (extReader.GetAttribute("OSName") == osName)
                    return extReader.GetAttribute("PlatformName");
            }
            return null;
        }
        #endregion

        #region getOSNameFromPlatform
        /// <summary>
        /// Reverse of getPlatformFromOSName: the first Map whose PlatformName matches exactly gives
        /// its OSName, else null.
        /// </summary>
        public static String getOSNameFromPlatform(String bundleDir, String platform)
        {
            XmlTextReader extReader = null;
            try
            {
                extReader = CreateReader(SDMain.getSoftwareStoreDirectory() + @"ClientComponents\extName.xml");
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("extName.xml not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            while (extReader.ReadToFollowing("Map"))
            {
                if (extReader.GetAttribute("PlatformName") == platform)
                    return extReader.GetAttribute("OSName");
            }
            return null;
        }
        #endregion getOSNameFromPlatform

        #region CreateSSTransferXml
        public static SSTA CreateSSTransferXml(String bundleDir, String platform)
        {
            int i;
            String[] tmp = new String[3];
            String file_path = null;
            String config_string, extDestDir;
            FileStream fs;
            XmlTextReader buildXml;
            SSTA SSTA_Status = SSTA.Failure;
            List<String> tgtVers = new List<String>();

            //add all entries
            if (new FileInfo(bundleDir + @"\_sstransferagent.xml").Exists)
                SSTA_Status = SSTA.AlreadyExists;
            else
                SSTA_Status = SSTA.DoesNotExist;

            //fail if we have an OS upgrade
            XmlTextReader ss_upgradeserver = CreateReader(bundleDir + @"\SS_UpgradeServer.xml");
            // ReadToFollowing("Package") searches the rest of the document, not only inside
            // OSFirmware. If OSFirmware is absent the reader is at the end, so no Package is
            // found. This returns before any file is created.
            ss_upgradeserver.Read();
            ss_upgradeserver.ReadToFollowing("OSFirmware");
            if (ss_upgradeserver.ReadToFollowing("Package"))
                return SSTA.Failure;

            //make new .xml file
            fs = File.Create(bundleDir + @"\_sstransferagent.xml.new");
            // With a null encoding the writer emits UTF-8 and leaves the encoding attribute out of
            // the declaration.
            m_txtWriter = new XmlTextWriter(fs, null);
            m_txtWriter.Formatting = Formatting.Indented;
            XmlTextReader ctrlReader = CreateReader(bundleDir + @"\SS_Info.xml");
            m_txtWriter.WriteStartDocument();
            m_txtWriter.WriteStartElement("Devices");

            // Unlike GetSupportedDevices, this takes every TargetAlias and then every Target,
            // unsorted; a repeated version gives a repeated Device.
            ss_upgradeserver = CreateReader(bundleDir + @"\ss_upgradeserver.xml");
            while (ss_upgradeserver.ReadToFollowing("TargetAlias"))
                tgtVers.Add(ss_upgradeserver.GetAttribute("HardwareVersion"));
            ss_upgradeserver = CreateReader(bundleDir + @"\ss_upgradeserver.xml");
            while (ss_upgradeserver.ReadToFollowing("Target"))
                tgtVers.Add(ss_upgradeserver.GetAttribute("HardwareVersion"));
            for (i = 0; i < tgtVers.Count; i++)
            {
                // tmp is only ever created empty, so each entry in tgtVers gets a Device element.
                if (tmp[0] != "Software")
                {
                    m_txtWriter.WriteStartElement("Device");
                    m_txtWriter.WriteAttributeString("Type", tgtVers[i]);
                    m_txtWriter.WriteAttributeString("Family", "");
                    m_txtWriter.WriteAttributeString("Model", "");
                    config_string = tgtVers[i];

                    //write file info
                    if (SSTA_Status == SSTA.DoesNotExist)
                    {
                        m_txtWriter.WriteStartElement("Files");
                        // SrcDir is the storage name mapped to the platform in extName.xml, or "SD
                        // Card" when unmapped.
                        m_txtWriter.WriteAttributeString("SrcDir", getStorageName(platform, bundleDir));
                        m_txtWriter.WriteComment("files to load to the device");
                        // buildXml is reopened for each Device, so every Device lists the Packages.
                        buildXml = CreateReader(bundleDir + @"\UpgradeConfig.xml");
                        while (buildXml.ReadToFollowing("Package"))
                        {
                            // Base is written as both SrcName and DestName, so the file keeps its
                            // name on the device.
                            file_path = buildXml.GetAttribute("Base");
                            m_txtWriter.WriteStartElement("File", null);
                            m_txtWriter.WriteAttributeString("SrcName", file_path);
                            m_txtWriter.WriteAttributeString("DestName", file_path);
                            extDestDir = buildXml.GetAttribute("DestDir").Replace("RAM:", "\\");
                            // DestDir, its RAM prefix made a backslash, is cut to everything up to
                            // and including its last backslash.
                            // For example, "\Windows\Startup\x.cab" gives "\Windows\Startup\", and
                            // a value with no backslash gives "".
                            extDestDir = extDestDir.Substring(0, extDestDir.LastIndexOf("\\") + 1);
                            m_txtWriter.WriteAttributeString("DestDir", extDestDir);
                            m_txtWriter.WriteAttributeString("ConfigString", config_string);
                            //setting the OS type so that the PPC's windows temporary director matches the raw build's :(
                            m_txtWriter.WriteAttributeString("OS", "PocketPC");
                            m_txtWriter.WriteEndElement(); //File
                        }
                        // A second reader lists File elements after the Packages. The loop stops
                        // at the first File without SourceDir instead of skipping it.
                        buildXml = CreateReader(bundleDir + @"\UpgradeConfig.xml");
                        while (buildXml.ReadToFollowing("File"))
                        {
                            if (buildXml.GetAttribute("SourceDir") == null)
                                break;
                            file_path = buildXml.GetAttribute("SourceDir").Substring(buildXml.GetAttribute("SourceDir").LastIndexOf("\\") + 1);
                            m_txtWriter.WriteStartElement("File", null);
                            m_txtWriter.WriteAttributeString("SrcName", file_path);
                            m_txtWriter.WriteAttributeString("DestName", file_path);
                            // Keeps the directory part of DestDir. "\Windows\a.cab" gives
                            // "\Windows\"; "\a.cab" gives "\", and no backslash gives "", both of
                            // which become the two-character string "\\".
                            extDestDir = buildXml.GetAttribute("DestDir").Substring(0, buildXml.GetAttribute("DestDir").LastIndexOf("\\") + 1);
                            if (extDestDir.Equals("\\") || extDestDir.Equals(""))
                                extDestDir = @"\\";
                            m_txtWriter.WriteAttributeString("DestDir", extDestDir);
                            m_txtWriter.WriteAttributeString("ConfigString", config_string);
                            //setting the OS type so that the PPC's windows temporary director matches the raw build's :(
                            m_txtWriter.WriteAttributeString("OS", "PocketPC");
                            m_txtWriter.WriteEndElement(); //File
                        }
                        // write the run file at the end for this case
                        writeRequired(config_string, bundleDir);
                        m_txtWriter.WriteEndElement(); //Files
                        m_txtWriter.WriteEndElement(); //Device
                    }

                    //write instructions for flashing from storage
                    else
                    {
                        String srcDir;
                        // Only the first Files element's SrcDir from the earlier transfer file is
                        // used, and the reader is closed before writing continues.
                        XmlTextReader oldXml = CreateReader(bundleDir + @"\_sstransferagent.xml");
                        oldXml.ReadToFollowing("Files");
                        srcDir = oldXml.GetAttribute("SrcDir");
                        oldXml.Close();
                        // For SrcDir "\Temp" this writes Chain and DeleteDir on "\Temp", CopyDir
                        // from "\SD Card\Temp" to "\Temp", and a registry value
                        // PostBootFileLocation of "\Temp", in that order.
                        m_txtWriter.WriteStartElement("Commands");
                        m_txtWriter.WriteStartElement("Chain");
                        m_txtWriter.WriteAttributeString("Dir", srcDir);
                        m_txtWriter.WriteEndElement();
                        m_txtWriter.WriteStartElement("DeleteDir");
                        m_txtWriter.WriteAttributeString("Dir", srcDir);
                        m_txtWriter.WriteEndElement();
                        m_txtWriter.WriteStartElement("CopyDir");
                        m_txtWriter.WriteAttributeString("SrcDir", @"\SD Card" + srcDir);
                        m_txtWriter.WriteAttributeString("DestDir", srcDir);
                        m_txtWriter.WriteEndElement();
                        m_txtWriter.WriteStartElement("SetRegKey");
                        m_txtWriter.WriteAttributeString("KeyName", @"Software\Intermec\Devmgmt\SSTransferAgent");
                        m_txtWriter.WriteAttributeString("ValueName", "PostBootFileLocation");
                        m_txtWriter.WriteAttributeString("Value", srcDir);
                        m_txtWriter.WriteEndElement();
                        m_txtWriter.WriteEndElement(); //Commands
                        m_txtWriter.WriteEndElement(); //Device
                    }
                }
            }
            // The writer is closed before the stream it wraps. The result stays in
            // _sstransferagent.xml.new; this method does not rename it.
            m_txtWriter.WriteEndElement(); //Devices
            m_txtWriter.WriteEndDocument();
            m_txtWriter.Close();
            fs.Close();
            return SSTA_Status;
        }
        #endregion
        #region getStorageName
        /// <summary>
        /// Returns the Ext of the first Map whose PlatformName equals platform, or "SD Card" when
        /// none matches. Any failure while reading the map ends the application.
        /// </summary>
        private static string getStorageName(string platform, string bundleD)
        {
            XmlTextReader ctrlReader = null;
            try
            {
                ctrlReader = CreateReader(EXT_STORAGE_MAP);
                while (ctrlReader.ReadToFollowing("Map"))
                {
                    // A Map without PlatformName makes Equals throw, and the catch turns that into
                    // application exit.
                    if (ctrlReader.GetAttribute("PlatformName").Equals(platform))
                        return ctrlReader.GetAttribute("Ext");
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error creating extName reader", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
                Thread.CurrentThread.Abort();
            }

            // Reached only when no Map matches the platform.
            return "SD Card";
        }
        #endregion

        #region writeRequired
        /// <summary>
        /// Writes through the shared m_txtWriter, so it must run while CreateSSTransferXml has a
        /// Files element open. Nothing is written when upgradeconfig.xml has no FlashWriter.
        /// </summary>
        private static void writeRequired(string deviceType, string bDir)
        {
            XmlTextReader upgradeConfig = CreateReader(bDir + @"\upgradeconfig.xml");
            if (upgradeConfig.ReadToFollowing("FlashWriter"))
            {
                String fileName;
                try
                {
                    // Substring from LastIndexOf keeps the leading backslash: Name
                    // "\Windows\fw.exe" gives fileName "\fw.exe" and dir "\Windows". A Name with
                    // no backslash makes LastIndexOf -1, which throws here and skips the entry.
                    fileName = upgradeConfig.GetAttribute("Name").Substring(upgradeConfig.GetAttribute("Name").LastIndexOf("\\"));
                }
                catch (ArgumentOutOfRangeException) { return; }
                String dir = upgradeConfig.GetAttribute("Name").Substring(0, upgradeConfig.GetAttribute("Name").LastIndexOf("\\"));
                m_txtWriter.WriteStartElement("File", null);
                // SrcName is left empty; the entry names a file on the device to run, marked by
                // Run, with CmdLine copied from FlashWriter and the root as its start folder.
                m_txtWriter.WriteAttributeString("SrcName", "");
                m_txtWriter.WriteAttributeString("DestName", fileName);
                m_txtWriter.WriteAttributeString("DestDir", dir);
                m_txtWriter.WriteAttributeString("ConfigString", deviceType);
                m_txtWriter.WriteAttributeString("OS", "PocketPC");
                m_txtWriter.WriteAttributeString("Run", "true");
                m_txtWriter.WriteAttributeString("CmdLine", upgradeConfig.GetAttribute("CmdLine"));
                m_txtWriter.WriteAttributeString("StartIn", @"\");
                m_txtWriter.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// True when any Package follows the first OSFirmware, the same test CreateSSTransferXml
        /// makes before writing; without OSFirmware the reader is at the end, so the result is
        /// false.
        /// </summary>
        private static bool IsOsUpgrade(String ss_upgradeserverPath)
        {
            XmlTextReader ss_upgradeserver = CreateReader(ss_upgradeserverPath);

            ss_upgradeserver.ReadToFollowing("OSFirmware");
            if (ss_upgradeserver.ReadToFollowing("Package"))
                return true;

            return false;
        }
    }
}
