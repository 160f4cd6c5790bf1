/*
 * Prepares a client upgrade in a staging folder. Check asks the server's upgrade service for
 * instructions. SetStage empties the folder, downloads the package named in those instructions,
 * and writes the version and script files beside it. GetResult reads a result file from the same
 * folder. All file names come from the public static fields, which any code can reassign before
 * calling these methods.
 */
using System;
using System.Linq;
using System.IO;

using System.Net;

using System.ServiceModel;

using EltaTo.IWS.ClientTools.IWSLicenseServerSvc;
using EltaTo.IWS.Upgrading;

using Alvotor.Utilities.Extensions;

namespace EltaTo.IWS.ClientTools
{
    public static class UpgradeTools
    {
        public static string STAGE_FOLDER = "C:\\AMS_Upgrade";
        public static string VERSION_FILENAME = "Version.txt";
        public static string SCRIPT_FILENAME = "Upgrade.bat";
        public static string RESULT_FILENAME = "Result.ini";

        /// <summary>
        /// Requests upgrade instructions from server, making sure the specified stage exists
        /// </summary>
        public static ProductUpgradeInstructions Check(IWSServerAddress serverAddress, DirectoryInfo stage, string swSerialNo)
        {
            if (serverAddress == null)
            {
                throw new ArgumentNullException("serverAddress");
            }
            if (stage == null)
            {
                throw new ArgumentNullException("stage");
            }
            // Creates the stage if it is missing, and throws if it still does not exist
            // afterwards.
            if (!stage.ReallyExists())
            {
                stage.Create();
            }
            if (!stage.ReallyExists())
            {
                throw new ArgumentNullException("stage does not exist");
            }
            if (String.IsNullOrWhiteSpace(swSerialNo))
            {
                throw new ArgumentNullException("swSerialNo");
            }

            // A new client is created for each call. It is always shut down in finally: a faulted
            // channel is aborted, because Close would throw on it.
            UpgradeContractClient client = new UpgradeContractClient(IWSServerAddress.Binding(), serverAddress.SvcEP_Upgrade());
            try
            {
                return client.Upgrade_Check(stage, swSerialNo);
            }
            finally
            {
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else
                {
                    client.Close();
                }
            }
        }
        /// <summary>
        /// On any download error, a file left at the target is deleted before the exception is
        /// rethrown, so the stage does not keep a partial package.
        /// </summary>
        private static void Fetch(Uri url, FileInfo file)
        {
            WebClient client = new WebClient();

            //-- Download requested file from url
            try
            {
                client.DownloadFile(url.AbsoluteUri, file.FullName);
            }
            catch (Exception ex)
            {
                if (file.ReallyExists())
                {
                    file.Delete();
                }

                throw ex;
            }
        }
        /// <summary>
        /// Clear the specified stage folder of any residue files from a previous upgrade
        /// </summary>
        public static void ClearStage(DirectoryInfo stage)
        {
            if (stage == null)
            {
                throw new ArgumentNullException("stage");
            }
            if (!stage.ReallyExists())
            {
                Directory.CreateDirectory(stage.FullName);
            }
            if (!stage.ReallyExists())
            {
                throw new ArgumentNullException("stage does not exist");
            }

            //-- Clear staging folder
            foreach (FileInfo file in stage.GetFiles())
            {
                // A file that cannot be deleted is skipped silently. Subfolders and the files
                // inside them are left alone, because GetFiles lists only top-level files.
                try
                {
                    file.Delete();
                }
                catch { }
            }
        }
        public static void SetStage(DirectoryInfo stage, ProductUpgradeInstructions instructions)
        {
            if (stage == null)
            {
                throw new ArgumentNullException("stage");
            }
            if (instructions == null)
            {
                throw new ArgumentNullException("instructions");
            }

            //-- Protect from previous updates
            ClearStage(stage);

            //-- Download file
            string downloadFilename = instructions.DownloadUrl.SafeSubstring(instructions.DownloadUrl.LastIndexOf("/") + 1);
            // The file name is the text after the last '/' in the URL, so .../pkg/setup.zip gives
            // setup.zip. A URL with no '/' gives LastIndexOf -1, so the whole URL becomes the
            // name.
            FileInfo downloadFile = stage.GetFileInfo(downloadFilename);
            Fetch(new Uri(instructions.DownloadUrl), downloadFile);

            //-- Write support files
            using (StreamWriter verWriter = new StreamWriter(stage.GetFileInfo(VERSION_FILENAME).FullName, true))
            {
                // The writers open in append mode, but ClearStage has just deleted both files, so
                // each starts empty unless that delete failed.
                verWriter.WriteLine(instructions.Version);
            }
            using (StreamWriter scrWriter = new StreamWriter(stage.GetFileInfo(SCRIPT_FILENAME).FullName, true))
            {
                scrWriter.Write(instructions.Script);
            }
        }
        /// <summary>
        /// Retrieve upgrade result, if service left one behind
        /// </summary>
        public static UpgradeResult GetResult(DirectoryInfo stage)
        {
            if (stage == null)
            {
                throw new ArgumentNullException("stage");
            }

            // Reads the file named by RESULT_FILENAME. ClearStage deletes it, so a result left by
            // an earlier upgrade is gone once SetStage has run.
            return UpgradeResult.Read(stage.GetFileInfo(RESULT_FILENAME));
        }
    }
}
