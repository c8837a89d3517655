/*
 * Empties a chosen destination folder and fills it with a software bundle, showing progress in a
 * small window that has no close box. StartCreate shows the window and runs WorkerThread on its
 * own thread. That thread refuses the system drive root and the Windows folder, deletes everything
 * under the destination, then takes one of two paths: if the bundle contains imageLocation.sd it
 * copies the whole directory named there, otherwise it builds m_fileList from UpgradeConfig.xml
 * and hands it to SendFiles. Every label and progress change goes through the Set helpers, which
 * marshal onto the UI thread. processSdNormally fills m_fileList, and it must be filled before
 * SdHasEnoughSpace and SendFiles read it.
 */
using System;
using System.Resources;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Text;

using System.Windows.Forms.VisualStyles;
using CS_SSAPI;
using System.Xml;

using SSCreateSdCard.Properties;
using Intermec.Application.SmartSystems;

namespace Intermec.Application.SmartSystems.SSCreateSdCard
{
    using Application = System.Windows.Forms.Application;

    public partial class FileHandler : Form
    {
        /// <summary>
        /// Signatures that let each UI helper pass itself to Invoke, so the same call is repeated
        /// on the thread that owns the controls.
        /// </summary>
        private delegate void SetTextCallback (string text);
        private delegate void SetIntCallback (int n);
        private delegate DirectoryInfo GetDirectoryInfoCallback(); 
        private delegate void StepProgressBarCallback();

        /// <summary>
        /// Name of a file in the bundle folder whose presence switches WorkerThread to copying a
        /// whole image directory; the file's text is the path of that directory.
        /// </summary>
        private const String OVERRIDE_FILE = "imageLocation.sd";

        /// <summary>
        /// Each entry holds the source path at index 0 and the formatted destination path at index
        /// 1; processSdNormally fills it through XmlHandler.
        /// </summary>
        private List<String[]> m_fileList = new List<String[]>();
        /// <summary>
        /// Destination folder, which is emptied completely before copying; that is why WorkerThread
        /// rejects system locations first.
        /// </summary>
        private DirectoryInfo m_driveDir;
        /// <summary>
        /// Bundle folder given on the command line; it holds UpgradeConfig.xml, the optional
        /// override file, the transfer agent XML and the autoflash lists.
        /// </summary>
        private DirectoryInfo m_bundleDirInfo;


        private Thread m_worker;
        String m_platform;


        /// <summary>
        /// Only stores the arguments; nothing runs until StartCreate is called. The platform
        /// selects the installer folder in CopyInstall and is passed to
        /// XmlHandler.CreateSSTransferXml.
        /// </summary>
        public FileHandler(DirectoryInfo driveDir, DirectoryInfo bundleDir, String platform)
        {
            InitializeComponent();

            m_driveDir = driveDir;
            m_bundleDirInfo = bundleDir;

            m_platform = platform;
        }

        public bool SendFiles(SSTA sstaExists)
        {
            // Spreads the bar's 10000 units over the list: with 3 entries each step is 3333, so a
            // full run ends at 9999.
            SetProgressBarStep(ProgressBar1.Maximum/m_fileList.Count);
            SetProgressBar(0);
            SetTask("Copying file: ");
            
            string customDir;

            string dstFile = "";
            string fileName = "";

            string srcFile;
            XmlTextReader xtrSrcFile;

            // With an existing transfer agent, files go into the folder named by the SrcDir
            // attribute of the first Files element in the bundle's _sstransferagent.xml. SrcDir is
            // appended directly to the drive path, so it needs its own leading separator. The
            // folder is created before the copies so they don't fail on it.
            if(sstaExists == SSTA.AlreadyExists)
            {
                xtrSrcFile = new XmlTextReader (m_bundleDirInfo.FullName + "\\_sstransferagent.xml");
                xtrSrcFile.ReadToFollowing ("Files");
                customDir = m_driveDir.FullName + xtrSrcFile.GetAttribute ("SrcDir");
                xtrSrcFile.Close();
                Directory.CreateDirectory (customDir);
            }
            else
            {
                // Otherwise every file lands flat in the destination root.
                customDir = m_driveDir.FullName;
            }

            for (int i = 0; i < m_fileList.Count; i++)
            {
                try
                {
                    // Only the name after the last backslash of the destination path is kept, so
                    // entries with the same file name share one target, and the later one is
                    // treated as already copied.
                    fileName = m_fileList[i][1].Substring(m_fileList[i][1].LastIndexOf('\\')+1);
                    SetContents(fileName);
                    // File.Copy is called without overwrite, so it throws IOException when the
                    // target exists; the second filter below turns that into a counted success.
                    File.Copy(m_fileList[i][0], customDir + "\\" + fileName);
                    StepProgressBar();
                }
                catch (DirectoryNotFoundException) when (File.Exists(m_fileList[i][0]))
                {
                    // Takes the folder part of the formatted destination path, up to and including
                    // its last backslash.
                    dstFile = m_fileList[i][1].Substring(0, m_fileList[i][1].LastIndexOf('\\')+1);
                    Directory.CreateDirectory(dstFile);
                    // Retry the same entry, whose source is there, after creating its folder; a
                    // missing source is reported below. The folder is taken from the second element
                    // of the entry (the formatted destination path), while the copy target is built
                    // from customDir, so the retry only succeeds when the two point at the same
                    // folder.
                    i--;
                }
                // A file that is already on the card is kept, and any other failure is reported.
                catch (IOException) when (File.Exists(customDir + "\\" + fileName))
                {
                    // Counted as done so the bar still advances past this entry.
                    StepProgressBar();
                }
                catch (Exception ex)
                {
                    // Any other failure ends the whole transfer at this entry; files already
                    // copied stay on the card.
                    MessageBox.Show("Unknown file transfer error.\r\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            // Any state other than DoesNotExist means the transfer agent is used, so the installer
            // goes with it. Otherwise the card depends on an autoflash list.
            if (sstaExists != SSTA.DoesNotExist)
            {
                try
                {
                    // A failure here, including an Install.exe already present on the card, only
                    // produces a warning, and SendFiles still returns true.
                    CopyInstall();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Warning: Copy of Install.exe failed. \n"+ ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                // If the bundle has no list of either name, one is generated on the card. If the
                // bundle has one and the card does not, it is copied, with autoflash.lst preferred
                // over _autoflash.lst. A card that already has a list is left alone.
                if (!(checkAutoFlash(m_bundleDirInfo.FullName)))
                {
                    createAutoFlash(m_bundleDirInfo, m_driveDir.FullName);
                }
                else
                {
                    if (!(checkAutoFlash(m_driveDir.FullName)))
                    {
                        try
                        {
                            if (File.Exists(m_bundleDirInfo.FullName + "\\autoflash.lst"))
                            {
                                File.Copy(m_bundleDirInfo.FullName + "\\autoflash.lst", m_driveDir.FullName + "\\autoflash.lst");
                            }
                            else if (File.Exists(m_bundleDirInfo.FullName + "\\_autoflash.lst"))
                            {
                                File.Copy(m_bundleDirInfo.FullName + "\\_autoflash.lst", m_driveDir.FullName + "\\_autoflash.lst");
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error copying autoflash.lst:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }

            // The bundle's .new transfer agent file becomes the card's _sstransferagent.xml, and
            // the source is deleted only after the copy works. Any IOException, such as a missing
            // .new file or an existing target, is ignored, and the method still returns true.
            srcFile = m_bundleDirInfo.FullName + "\\_sstransferagent.xml.new";
            dstFile = m_driveDir.FullName + "\\_sstransferagent.xml";
            try
            {
                File.Copy(srcFile, dstFile);
                File.Delete(srcFile);
            }
            catch(IOException)
            {
            }

            return true;
        }

        /// <summary>
        /// Writes _autoflash.lst in the destination as ASCII lines ending in CRLF. It lists first
        /// the bundle files whose full path contains "eboot", then the .bin files already on the
        /// destination whose path does not. Example: a bundle file eboot.nb0 and a card file os.bin
        /// give "eboot.nb0\r\nos.bin\r\n". Both tests are case-sensitive substring matches on the
        /// full path. If the file can't be created, a message is shown and nothing is written.
        /// </summary>
        private void createAutoFlash(DirectoryInfo bundleDir, String dstDirName)
        {
            FileStream fs = null;

            try
            {
                fs = File.Create(dstDirName + "\\_autoflash.lst");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error creating autoflash.lst:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ASCIIEncoding asciiEncoder = new ASCIIEncoding();

            string fileName;

            byte[] fileNameBytes;

            for (int i = 0; i < bundleDir.GetFiles().Length; i++)
            {
                if (bundleDir.GetFiles()[i].FullName.Contains("eboot"))
                {
                    fileName = bundleDir.GetFiles()[i].Name + "\r\n";
                    fileNameBytes = asciiEncoder.GetBytes(fileName);
                    fs.Write(fileNameBytes, 0, fileNameBytes.Length);
                }
            }

            // Scans the destination rather than the bundle, so only .bin files that SendFiles has
            // already copied are listed.
            DirectoryInfo dstDirInfo = new DirectoryInfo(dstDirName);

            for (int i = 0; i < dstDirInfo.GetFiles().Length; i++)
            {
                if (dstDirInfo.GetFiles()[i].FullName.Contains(".bin") && !dstDirInfo.GetFiles()[i].FullName.Contains("eboot"))
                {
                    fileName = dstDirInfo.GetFiles()[i].Name + "\r\n";
                    fileNameBytes = asciiEncoder.GetBytes(fileName);
                    fs.Write(fileNameBytes, 0, fileNameBytes.Length);
                }
            }

            fs.Close();
        }

        /// <summary>
        /// True when either autoflash.lst or _autoflash.lst exists in the folder.
        /// </summary>
        private bool checkAutoFlash(String dirName)
        {
            if (File.Exists(dirName + "\\autoflash.lst") || File.Exists(dirName + "\\_autoflash.lst"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes everything beneath d depth-first but leaves d itself. It steps the bar once per
        /// file and once per directory, which matches what CountFiles counts for the same tree.
        /// </summary>
        public void EmptyDirectory(DirectoryInfo d)
        {
            SetTask("Deleting file:");

            DirectoryInfo[] directories = d.GetDirectories();
            FileInfo[] allFiles = d.GetFiles();
            for (int i = 0; i < directories.Length; i++)
            {
                SetContents(directories[i].Name + " (directory)");
                try
                {
                    EmptyDirectory(directories[i]);
                    Directory.Delete(directories[i].FullName);
                }
                catch (Exception)
                {
                    // When a directory won't delete, its attributes are reset to plain Directory,
                    // which clears read-only, hidden and system, and the delete is tried once
                    // more. A second failure is not caught here and leaves the method.
                    directories[i].Attributes = 0;
                    directories[i].Attributes |= FileAttributes.Directory;
                    Directory.Delete(directories[i].FullName);
                }
                StepProgressBar();
            }


            for (int i = 0; i < allFiles.Length; i++)
            {
                try
                {
                    SetContents(allFiles[i].Name);
                    File.Delete(allFiles[i].FullName);
                }
                catch (UnauthorizedAccessException)
                {
                    // A read-only file has the flag cleared and is deleted again. A file that
                    // raises IOException, for example one in use, is skipped but still counted.
                    allFiles[i].IsReadOnly = false;
                    File.Delete(allFiles[i].FullName);
                }
                catch (IOException)
                {
                }
                StepProgressBar();
            }
        }

        /// <summary>
        /// Total bytes of all files under di, recursively; SdHasEnoughSpace uses it for the bundle
        /// folder.
        /// </summary>
        public static long DirectorySize(DirectoryInfo di)
        {
            long size = 0;    
            FileInfo[] fi = di.GetFiles();

            for (int i = 0; i < fi.Length; i++)
            {
                size += fi[i].Length;
            }

            DirectoryInfo[] subDi = di.GetDirectories();

            for (int i = 0; i < subDi.Length; i++)
            {
                size += DirectorySize(subDi[i]);
            }   

            return size;
        }

        /// <summary>
        /// Counts files plus directories; each directory counts once for itself plus its contents.
        /// Example: a folder holding two files and one subfolder with one file gives 2 + 1 + 1 = 4,
        /// the number of steps EmptyDirectory takes.
        /// </summary>
        public long CountFiles(DirectoryInfo d)
        {
            long totalSize = 0;

            SetTask("Preparing to format...");
            DirectoryInfo[] directories = d.GetDirectories();
            FileInfo[] allFiles = d.GetFiles();

            for (int i = 0; i < allFiles.Length; i++)
                totalSize++;
            for (int i = 0; i < directories.Length; i++)
            {
                totalSize++;
                totalSize += CountFiles(directories[i]);
            }
            return totalSize;
        }

        public void WorkerThread()
        {
            long fileOperations;
            // For example, C:\Windows gives a root of C:\. The destination may be neither that
            // root nor anywhere under the Windows folder, since it is about to be emptied.
            String windowsDir = Environment.GetEnvironmentVariable("SystemRoot");
            String rootDir = Path.GetPathRoot(windowsDir);

            #region Check for invalid destination
                if(m_driveDir.FullName.Equals(rootDir)
                        || m_driveDir.FullName.StartsWith(windowsDir))
                {
                    MessageBox.Show("The destination selected could result in the deletion of necessary system files." +
                        "\nInstallations on " + rootDir + " or in " + windowsDir + " are not permitted." +
                        "\nThe application will now exit.", "Invalid Destination", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Exit asks the message loop to close, and aborting the worker stops this
                    // method so nothing gets deleted.
                    Application.Exit();
                    Thread.CurrentThread.Abort();
                }
            #endregion

            #region Count Files
                // Emptying runs before either copy path, so a later stop for a bad override file
                // or lack of space leaves the destination empty. A count of zero skips the step
                // calculation and the delete.
                fileOperations = this.CountFiles(m_driveDir);
                if (fileOperations != 0)
                {
                    SetProgressBar(0);
                    SetProgressBarStep(ProgressBar1.Maximum / (int) fileOperations);
                    this.EmptyDirectory(m_driveDir);
                }
            #endregion

            #region Imaging Override

            // Concatenating the DirectoryInfo uses its ToString, which gives the path it was
            // constructed with rather than FullName.
            string image_location_path = m_bundleDirInfo + "\\" + OVERRIDE_FILE;

            if (File.Exists(image_location_path))
            {
                string image_location_dir = null;

                // Make sure the OVERRIDE_FILE has a valid path to the image location

                try
                {
                    // The file's whole text, trimmed of surrounding whitespace and line breaks, is
                    // taken as one directory path.
                    image_location_dir = File.ReadAllText(image_location_path).Trim();
                }
                catch (Exception error)
                {
                    MessageBox.Show(
                        "The image path file could not be read.\r\n" + image_location_path,
                        error.GetType().ToString(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    Application.Exit();
                    Thread.CurrentThread.Abort();
                }

                // Directory.Exists is false for a missing or malformed path, so any text that is
                // not an existing folder stops here.
                if (!Directory.Exists(image_location_dir))
                {
                    MessageBox.Show(
                        "An image path file is present, but it did not contain a valid image path.\r\n" + image_location_path,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    Application.Exit();
                    Thread.CurrentThread.Abort();
                }

                // Make sure we have enough space on the SD card to store all of the files

                if (! canSdHoldOverrideDirectory(image_location_dir))
                {
                    MessageBox.Show(
                        "SD Card does not have enough space for this transfer.",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    Application.Exit();
                    Thread.CurrentThread.Abort();
                }

                // The application exits on success or failure. Unlike the normal path, this one
                // writes no transfer agent XML, installer or autoflash list.
                if (copyUpgradeFilesDirectlyToSdCard(image_location_dir))
                {
                    MessageBox.Show("SD Card has been created on " + m_driveDir.FullName, "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Application.Exit();
                }
                else
                {
                    MessageBox.Show("An error ocurred during the transfer.\nSD Card could not be created.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
            }
            #endregion Imaging Override

            else
            {
                // Without the override file, the card is built from UpgradeConfig.xml.
                processSdNormally();
            }
 
        }

        private void processSdNormally()
        {
            #region Process non-override SD Card
            // FindFiles gathers the entries and FormatForSend rewrites them against the
            // destination path; each result replaces m_fileList in turn.
            XmlHandler xh = new XmlHandler(m_bundleDirInfo.FullName + "\\UpgradeConfig.xml");
            
            m_fileList = xh.FindFiles(m_bundleDirInfo.FullName);
            m_fileList = xh.FormatForSend(m_fileList, m_driveDir.FullName);

            // The space check must follow the list, because it sums the sizes of the listed source
            // files.
            if (!SdHasEnoughSpace())
            {
                MessageBox.Show("SD Card does not have enough space\n for this transfer.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                Thread.CurrentThread.Abort();
            }

            // The returned state decides, inside SendFiles, where files go and whether Install.exe
            // or an autoflash list is written.
            SSTA sstaExists = XmlHandler.CreateSSTransferXml(m_bundleDirInfo.FullName, m_platform);

            if (SendFiles(sstaExists))
            {
                MessageBox.Show("SD Card has been created on " + m_driveDir.FullName, "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
            }
            else
            {
                MessageBox.Show("An error ocurred during the transfer.\nSD Card could not be created.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
            #endregion Process non-override SD Card
        }

        /*
         * Calculate how much space the given directory need and compare it to available 
         * space on the SD Card.
         */
        private bool canSdHoldOverrideDirectory(string pathOs)
        {
            // Compares the total file length of the image directory with the destination drive's
            // free bytes; equal values pass.
            DirectoryInfo imageLocationDir = new DirectoryInfo(pathOs);
            long imageDirSize = getDirectorySize(imageLocationDir);

            DriveInfo destinationDrive = new DriveInfo(m_driveDir.FullName);

            if (destinationDrive.AvailableFreeSpace < imageDirSize)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recursive total of file lengths, subfolders first; it gives the same result as
        /// DirectorySize.
        /// </summary>
        private long getDirectorySize(DirectoryInfo dir)
        {
            long size = 0;

            DirectoryInfo[] dirs = dir.GetDirectories();

            foreach (DirectoryInfo subdirectory in dirs)
            {
                size += getDirectorySize(subdirectory);
            }

            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                size += file.Length;
            }

            return size;
        }

        /// <summary>
        /// Counts files only, not folders, because the copy steps the bar once per file.
        /// </summary>
        private int countAllFiles(DirectoryInfo di)
        {
            int count = 0;

            foreach (FileInfo file in di.GetFiles())
            {
                count++;
            }
            foreach (DirectoryInfo subDir in di.GetDirectories())
            {
                count += countAllFiles(subDir);
            }

            return count;
        }

        /// <summary>
        /// Recreates each subfolder of sourceRoot under destinationRootPath, copies its files, then
        /// recurses, so the tree is rebuilt depth-first. A target file already present counts as
        /// copied. Any other error is shown and rethrown, which makes
        /// copyUpgradeFilesDirectlyToSdCard return false.
        /// </summary>
        private void copySubDirectories(DirectoryInfo sourceRoot, String destinationRootPath)
        {
            foreach (DirectoryInfo subDir in sourceRoot.GetDirectories())
            {

                string destinationSubDirPathOs = destinationRootPath + "\\" + subDir.Name;

                Directory.CreateDirectory(destinationSubDirPathOs);

                foreach (FileInfo file in subDir.GetFiles())
                {
                    try
                    {

                        SetContents(file.Name);

                        File.Copy(file.FullName, destinationSubDirPathOs + "\\" + file.Name);
                        StepProgressBar();
                    }
                    catch (IOException) when (File.Exists(destinationSubDirPathOs + "\\" + file.Name)) { StepProgressBar(); }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unknown file transfer error.\r\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        throw ex;
                    }
                }

                copySubDirectories(subDir, destinationSubDirPathOs);
            }
        }

        /* 
         * Copy all of the contents of the given directory to the given directory
         * In this case, we're copying from the image directory to the
         * root of the SD card.
         */
          private bool copyUpgradeFilesDirectlyToSdCard(string pathOs)
          {
             DirectoryInfo sourceRoot = new DirectoryInfo(pathOs);

             if (sourceRoot.Exists)
             {
                 // Get the total file count to create an accurate progress bar.
 
                 int totalFiles = countAllFiles(sourceRoot);
                 // Math.Max keeps an empty image directory from dividing by zero; for example, 40
                 // files give a step of 250.
                 SetProgressBarStep(ProgressBar1.Maximum / Math.Max(totalFiles, 1));
                 SetProgressBar(0);
                 SetTask("Copying file: ");

                 string destinationRootPathOs = m_driveDir.FullName;

                 // Top-level files are copied first, then copySubDirectories handles every folder
                 // below.
                 foreach (FileInfo file in sourceRoot.GetFiles())
                 {
                     try
                     {
                          SetContents(file.Name);
                          File.Copy(file.FullName, destinationRootPathOs + "\\" + file.Name);
                          StepProgressBar();
                     }
                     catch (IOException) when (File.Exists(destinationRootPathOs + "\\" + file.Name)) { StepProgressBar(); }
                     catch (Exception ex)
                     {
                        MessageBox.Show("Unknown file transfer error.\r\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                     }
                 }

                 try
                 {
                    copySubDirectories(sourceRoot, destinationRootPathOs);
                 }
                 catch (Exception)
                 {
                    return false;
                 }
             }
             else
             {
                return false;
             }

             return true;
          }

        // return true if there is enough space on the SD Card
        private bool SdHasEnoughSpace()
        {
            DriveInfo driveInfo = null;
            long sizeSum = 0;

            // If the installer at this path is missing, it simply adds nothing to the total.
            string installerPath = SDMain.getSoftwareStoreDirectory()
                 + "Tools\\SSCreateSdCard\\Resources\\Installer.exe";

            // Can't get the drive info of a network drive right now
            // We really shouldn't be sending to network drives anyways
            try
            {
                // DriveInfo rejects UNC paths, so a network destination skips the check and is
                // treated as having room.
                driveInfo = new DriveInfo(m_driveDir.FullName);
            }
            catch
            {
                return true;
            }

            // First calculate the size of the !install directory

            sizeSum += DirectorySize(m_bundleDirInfo);
            
            // Now calculate the size of the files being transferred. A missing file is left to the
            // copy, which reports it.

            for(int i = 0; i < m_fileList.Count; i++)
            {
                FileInfo listed = new FileInfo(m_fileList[i][0]);
                sizeSum += listed.Exists ? listed.Length : 0;
            }

            // Calculate size of the SmartSystemsInstaller
            FileInfo ssi, xmlTransfer;

            try
            {
                ssi = new FileInfo(installerPath);
                if(ssi.Exists)
                    sizeSum += ssi.Length;

                xmlTransfer =
                    new FileInfo(m_bundleDirInfo.FullName + "\\_sstransferagent.xml");
                if(xmlTransfer.Exists)
                    sizeSum += xmlTransfer.Length;
            }
            catch(Exception)
            {
            }

            // The required total is the whole bundle folder, every listed source, the installer
            // and the transfer agent XML, all as file lengths, compared with free bytes.
            if (driveInfo.AvailableFreeSpace < sizeSum)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must be called on the UI thread. It shows the form there and hands the work to a new
        /// thread, so the window stays responsive while the worker marshals its updates back.
        /// </summary>
        public void StartCreate()
        {
            Show();
            Activate();
            m_worker = new Thread(new ThreadStart(this.WorkerThread));
            m_worker.Start();
        }

        private void CopyInstall()
        {
            string curDir = Directory.GetCurrentDirectory();
            // The installer for the constructor's platform is copied to the card root as
            // Install.exe.
            string installerPath = SDMain.getSoftwareStoreDirectory()
                 + "clientcomponents\\" + m_platform + "\\Installer.exe";
            string installPath = m_driveDir.FullName + "\\Install.exe";
            // Collapses the doubled backslashes left by joining paths, then gives a leading
            // backslash back its pair so a UNC path survives: \\server\share\\x becomes
            // \server\share\x and then \\server\share\x.
            installerPath = installerPath.Replace("\\\\", "\\");
            installPath = installPath.Replace("\\\\", "\\");
            if (installerPath.StartsWith("\\"))
                installerPath = "\\" + installerPath;
            if (installPath.StartsWith("\\"))
                installPath = "\\" + installPath;

            // No overwrite, so an Install.exe already on the card throws, which SendFiles turns
            // into a warning.
            File.Copy(installerPath, installPath);
        }

        /// <summary>
        /// Returns the full path of every file under dir: its own files first, then those of each
        /// subfolder in turn, depth-first.
        /// </summary>
        public static string[] RetrieveFiles(string dir)
        {
            return RecurseDir(dir).ToArray();
        }

        private static List<string> RecurseDir(string dir)
        {
            List<string> files = new List<string>();

            string[] fileArray = Directory.GetFiles(dir);
            for (int i = 0; i < fileArray.Length; i++)
            {
                files.Add(fileArray[i]);
            }

            foreach (string d in Directory.GetDirectories(dir))
            {
                fileArray = RecurseDir(d).ToArray();
                for (int i = 0; i < fileArray.Length; i++)
                {
                    files.Add(fileArray[i]);
                }
            }
            return files;
        }

        /// <summary>
        /// When called off the UI thread, each Set helper wraps itself in a delegate and calls
        /// Invoke, which blocks the worker until the UI thread has applied the change. On the UI
        /// thread it sets the control directly.
        /// </summary>
        private void SetContents(string text)
        {
            if (Label2.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetContents);
                Invoke(d, new object[] { text });
            }
            else
            {
                Label2.Text = text;
            }
        }

        /// <summary>
        /// Sets the heading label, such as "Copying file: " or "Deleting file:".
        /// </summary>
        private void SetTask(string text)
        {
            if (Label1.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetTask);
                Invoke(d, new object[] { text });
            }
            else
            {
                Label1.Text = text;
            }
        }

        /// <summary>
        /// n must lie between 0 and Maximum (10000), or the ProgressBar throws.
        /// </summary>
        private void SetProgressBar(int n)
        {
            if (ProgressBar1.InvokeRequired)
            {
                SetIntCallback d = new SetIntCallback(SetProgressBar);
                Invoke(d, new object[] { n });
            }
            else
            {
                ProgressBar1.Value = n;
            }
        }

        /// <summary>
        /// A full bar restarts from zero before stepping, so steps beyond the count cycle the bar
        /// instead of leaving it at the end.
        /// </summary>
        private void StepProgressBar()
        {
            if(ProgressBar1.InvokeRequired)
            {
                StepProgressBarCallback d = new StepProgressBarCallback(StepProgressBar);
                Invoke(d);
            }
            else
            {
                if(ProgressBar1.Value >= ProgressBar1.Maximum)
                    ProgressBar1.Value = 0;
                ProgressBar1.PerformStep();
            }
        }

        /// <summary>
        /// Step size used by StepProgressBar; callers compute it as 10000 divided by the number of
        /// operations.
        /// </summary>
        private void SetProgressBarStep(int n)
        {
            if(ProgressBar1.InvokeRequired)
            {
                SetIntCallback d = new SetIntCallback(SetProgressBarStep);
                Invoke(d, new object[] { n });
            }
            else
            {
                ProgressBar1.Step = n;
            }
        }
    }
}
