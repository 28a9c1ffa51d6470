/*
 * Writes a zip archive of filter-matched files from a list of folders into a stream supplied by
 * the caller. ZipFoldresIntoBuffer opens one ZipOutputStream over that stream and passes it to
 * ZipFolder for each folder in turn. ZipFolder collects the matching files recursively and hands
 * them to ZipFilesFromDirectory, which adds each non-hidden file under a name rooted at the
 * folder's own name. A failure while adding files is logged and cleared so the next folder still
 * goes in, but an exception inside ZipFolder itself ends the run.
 */
using ICSharpCode.SharpZipLib.Zip;
using FenbeRex.AgentObjectsManager.Helpers.GenerateArchive;
using FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.Collections.Generic;
using System.IO;

namespace FenbeRex.AgentObjectsManager.Helpers.GenerateArchive
{
    internal class GenerateArchiveHelper : IGenerateArchive
    {
        /// <summary>
        /// An empty list gives an empty archive and success. Disposing the ZipOutputStream finishes
        /// the archive, and with SharpZipLib's default ownership it also closes the caller's
        /// stream.
        /// </summary>
        public Error ZipFoldresIntoBuffer(List<ZipFolderInformation> a_szTargetList, Stream l_Stream)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = null;
            try
            {
                err = new Error();
                using (ZipOutputStream zipos = new ZipOutputStream(l_Stream))
                {
                    foreach (ZipFolderInformation item in a_szTargetList)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Starting to zip folder = {0}/{1}", item.BaseRootPath, item.AdditionalRelativeFromRootPath));
                        
                        err = ZipFolder(zipos, item);
                        if (!err.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to zip folder {0}/{1}", item.BaseRootPath, item.AdditionalRelativeFromRootPath));
                            // Stops at the first folder whose ZipFolder reports failure; entries
                            // already written stay in the archive.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        protected Error ZipFolder(ZipOutputStream a_pZipOutputStream, ZipFolderInformation pZipFolderInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = null;
            string szFindFilesResult = string.Empty;
            string szParsedFilterList = string.Empty;
            string zipFolderPathTemp = string.Empty;

            try
            {
                err = new Error();

                string[] filenames = null;

                zipFolderPathTemp = pZipFolderInformation.BaseRootPath;
                if (!string.IsNullOrEmpty(pZipFolderInformation.AdditionalRelativeFromRootPath))
                {
                    zipFolderPathTemp = Path.Combine(pZipFolderInformation.BaseRootPath, pZipFolderInformation.AdditionalRelativeFromRootPath);
                }

                List<string> filteredArrTemp = new List<string>();
                
                string Delimiter = string.Empty;
                // The joined filter text is used only in the log line below.
                foreach (string item in pZipFolderInformation.FiltersArr)
                {
                    szParsedFilterList = szParsedFilterList + Delimiter + item;
                    Delimiter = " | ";
                }
                
                Log4cplus.INFO_LogMessage(string.Format("Logs from folder {0} are going to be retrieved according to filters {1}", zipFolderPathTemp, szParsedFilterList));
                
                foreach (string filter in pZipFolderInformation.FiltersArr)
                {
                    string[] tempFilenames = null;
                    // Each filter searches all subdirectories, so a file matched by two filters is
                    // listed, and zipped, once per filter.
                    tempFilenames = Directory.GetFiles(zipFolderPathTemp, filter, SearchOption.AllDirectories);
                    if ((null != tempFilenames) && (0 < tempFilenames.Length))
                    {
                        foreach (string s in tempFilenames)
                        {
                            filteredArrTemp.Add(s);
                        }
                    }
                }

                filenames = filteredArrTemp.ToArray();
                szFindFilesResult = string.Join(System.Environment.NewLine, filenames);
                Log4cplus.INFO_LogMessage(string.Format("Info: Find files for {0}: {1}{2}", zipFolderPathTemp, System.Environment.NewLine, szFindFilesResult));
                // If ZipFilesFromDirectory fails, for example on an unreadable file, the rest of
                // this folder's files are skipped and the error is reset so the caller moves on.
                // An exception in this method, such as GetFiles on a missing folder, is not reset
                // and stops the caller's loop.
                err = ZipFilesFromDirectory(a_pZipOutputStream, filenames, pZipFolderInformation);
                if (false == err.Success)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Failed in compressing {0}, continue parsing next directory", zipFolderPathTemp));
                    err.Reset();
                }
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        protected Error ZipFilesFromDirectory(ZipOutputStream a_pZipOutputStream, string[] a_szFileList, ZipFolderInformation pZipFolderInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = null;
            string szZipFolderTargetEntryBaseFolder = string.Empty;
            string szZipEntryRelPath = string.Empty;
            string szZipBaseFolder = string.Empty;
            ZipEntry entry = null;
            FileStream fileStream;
            byte[] buffer = null;

            try
            {
                err = new Error();
                // Example: BaseRootPath D:\Data\Logs, relative path Sub and file
                // D:\Data\Logs\Sub\a\x.log give the base folder D:\Data\Logs\Sub\, the relative
                // part a\x.log and, after CleanName turns backslashes into slashes, the entry name
                // Logs/Sub/a/x.log.
                szZipFolderTargetEntryBaseFolder = Path.Combine(new DirectoryInfo(pZipFolderInformation.BaseRootPath).Name, pZipFolderInformation.AdditionalRelativeFromRootPath ?? string.Empty);
                szZipBaseFolder = Path.Combine(pZipFolderInformation.BaseRootPath, pZipFolderInformation.AdditionalRelativeFromRootPath ?? string.Empty);
               
                // With the trailing backslash, the Substring below also drops the separator. Every
                // file path must start with this folder, which holds for paths GetFiles returned
                // from the same combined folder.
                if (szZipBaseFolder[szZipBaseFolder.Length - 1] != '\\')
                    szZipBaseFolder += "\\";

                foreach (string fileName in a_szFileList)
                {
                    // Hidden files are skipped and get no entry.
                    FileAttributes HiddenFile = (FileAttributes.Hidden & File.GetAttributes(fileName));
                    if (HiddenFile != FileAttributes.Hidden)
                    {
                        szZipEntryRelPath = fileName.Substring(szZipBaseFolder.Length);
                        entry = new ZipEntry(ZipEntry.CleanName(Path.Combine(szZipFolderTargetEntryBaseFolder, szZipEntryRelPath)));
                        a_pZipOutputStream.PutNextEntry(entry);

                        {
                            // FileShare.ReadWrite allows reading files that another process still
                            // has open for writing. Each file is read wholly into memory before it
                            // is written to its entry.
                            using (fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                buffer = new byte[fileStream.Length];
                                fileStream.Read(buffer, 0, buffer.Length);
                            }                    
                        }
                        
                        a_pZipOutputStream.Write(buffer, 0, buffer.Length);
                        a_pZipOutputStream.CloseEntry();                   

                    }
                }
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

    }
}
