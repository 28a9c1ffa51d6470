/*
 * Packs log folders into an in-memory zip archive that is returned as a byte array.
 * ZipFoldresIntoBuffer opens one ZipOutputStream over a MemoryStream and hands it to ZipFolder for
 * each ZipFolderInformation. ZipFolder collects the files that match the folder's filters,
 * recursively. ZipFilesFromDirectory then writes each non-hidden file as an entry named under the
 * root folder's own name. The shared stream stays open across all folders, and the buffer is taken
 * only after the stream is disposed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using System.Runtime.InteropServices;
using FenbeRex.AgentObjectsManager.Helpers;

namespace FenbeRex.AgentObjectsManager.Handlers.SendAgentLogs
{
    public class GenerateAgentArchive
    {
        /// <summary>
        /// Returns false and leaves a_pZipBuffer untouched when a folder fails, or sets it to null
        /// on an exception. A folder counts as failed only when ZipFolder hits an exception, for
        /// example when its directory does not exist. An empty target list yields an archive with
        /// no entries.
        /// </summary>
        public bool ZipFoldresIntoBuffer(List<ZipFolderInformation> a_szTargetList, ref byte[] a_pZipBuffer)
        {
            bool bResult = true;

            string szLogMesage = string.Empty;
            string szLogMesgeOut = string.Empty;
            string szTempLogMessage = string.Empty;

            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var s = new ZipOutputStream(ms))
                    {
                        foreach (ZipFolderInformation ZipFolder in a_szTargetList)
                        {
                            szTempLogMessage = string.Format("Info: Strating to zip folder = {0}/{1}", ZipFolder.BaseRootPath, ZipFolder.AdditionalRelativeFromRootPath);

                            Log4cplus.INFO_LogMessage(szTempLogMessage);

                            bResult = this.ZipFolder(s, ZipFolder);
                            if (bResult != true)
                            {
                                szLogMesage = string.Format("Error: Failed to zip folder {0}/{1}", ZipFolder.BaseRootPath, ZipFolder.AdditionalRelativeFromRootPath);
                                Log4cplus.ERROR_LogMessage(szLogMesage);
                                bResult = false;
                                break;
                            }
                        }
                    }

                    // Read after the ZipOutputStream using block ends, because disposing that
                    // stream writes the zip central directory; ToArray still works on a
                    // MemoryStream that has been closed.
                    if (bResult != false)
                    {
                        a_pZipBuffer = ms.ToArray();
                    }
                }
            }
            catch (Exception exc)
            {
                szLogMesage = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message);
                Log4cplus.ERROR_LogMessage(szLogMesage);
                a_pZipBuffer = null;
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Resolves the folder as BaseRootPath, joined with AdditionalRelativeFromRootPath when
        /// that is non-empty, then searches it and all subfolders once per filter. A file matching
        /// two filters, such as *.log and *.*, is listed twice. A false result from writing entries
        /// is turned into true so the caller moves on to the next folder. Only an exception here,
        /// such as Directory.GetFiles on a missing folder, returns false.
        /// </summary>
        protected bool ZipFolder(ZipOutputStream a_pZipOutputStream, ZipFolderInformation pZipFolderInformation)
        {
            bool bResult = true;

            string szLogMesage = string.Empty;
            string szLogMesageOut = string.Empty;
            
            string szTempLogMessage = string.Empty;
            string szTempFiltersArr = string.Empty;
            string szTempFilterArrOut = string.Empty;
            string szFilterArrSetSeperator = string.Empty;
            string szFolderOfLogs = string.Empty;

            

            try
            {
                string[] szFileList = null;

                
                
                szFolderOfLogs = pZipFolderInformation.BaseRootPath;
                bool isEmpty = string.IsNullOrEmpty(pZipFolderInformation.AdditionalRelativeFromRootPath);
                if (!isEmpty)
                {
                    szFolderOfLogs = Path.Combine(pZipFolderInformation.BaseRootPath , pZipFolderInformation.AdditionalRelativeFromRootPath);
                }

                
                List<string> szFilterListFinal = new List<string>();

                // Builds only the log text, joining filters with " | " (for example *.log |
                // *.txt); the separator is empty before the first filter.
                foreach (string szCurrentFilter in pZipFolderInformation.FiltersArr)
                {
                    szTempFilterArrOut += szFilterArrSetSeperator + szCurrentFilter;
                    szFilterArrSetSeperator = " | ";
                }

                szTempLogMessage = string.Format("Logs from folder {0} are going to be retrieved according to filters {1}", szFolderOfLogs, szTempFilterArrOut);
                Log4cplus.INFO_LogMessage(szTempLogMessage);

                foreach (string szFilter in pZipFolderInformation.FiltersArr)
                {
                    string[] szTempListOfLogs = null;
                    szTempListOfLogs = Directory.GetFiles(szFolderOfLogs, szFilter, System.IO.SearchOption.AllDirectories);

                    if (szTempListOfLogs == null || szTempListOfLogs.Length == 0)
                    {
                        continue;
                    }

                    foreach (string szTempFilterFindFile in szTempListOfLogs)
                    {
                        szFilterListFinal.Add(szTempFilterFindFile);
                    }

                }

                szFileList = szFilterListFinal.ToArray();   


                szTempFiltersArr = string.Join(Environment.NewLine, szFileList);

                szTempLogMessage = string.Format("Info: Find files for {0}: {1}{2}", szFolderOfLogs, Environment.NewLine, szTempFiltersArr);
                Log4cplus.INFO_LogMessage(szTempLogMessage);

                

                bResult = ZipFilesFromDirectory(a_pZipOutputStream, szFileList , pZipFolderInformation); 
                if (bResult != true)
                {
                    szTempLogMessage = string.Format("Info: Failed in compressing {0}, continue parsing next directory", szFolderOfLogs);
                    Log4cplus.INFO_LogMessage(szTempLogMessage);
                    bResult = true;
                }

            }
            catch (Exception exc)
            {
                szLogMesage = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message);
                Log4cplus.ERROR_LogMessage(szLogMesage);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Names each entry as the root folder name, then the additional relative path, then the
        /// path below the searched folder. For example, BaseRootPath C:\Agent\Logs,
        /// AdditionalRelativeFromRootPath Sub and file C:\Agent\Logs\Sub\a\x.log give
        /// Logs\Sub\a\x.log, which CleanName turns into Logs/Sub/a/x.log. Hidden files are skipped.
        /// An exception stops the remaining files of this folder and returns false.
        /// </summary>
        protected bool ZipFilesFromDirectory(ZipOutputStream a_pZipOutputStream, string[] a_szFileList, ZipFolderInformation pZipFolderInformation)
        {
            string szLogMesage = string.Empty;
            string szLogMesgeOut = string.Empty;
            bool bResult = true;

            try
            {
                string szFolderFormBase = string.Empty;
                DirectoryInfo pDirRoot = null;
                string szFileNameInsideZip = string.Empty;
                string szSourceSubDirPathInMemory = string.Empty;
                string szFileNameRelCrpPath = string.Empty;
                string szSourceFullPathInMemory = string.Empty;
                string szFileNameInsideZipTempSlashes = string.Empty;
                FileAttributes currentFileAttributes;
                foreach (string szSourceFullPathInMemory2 in a_szFileList)
                {
                    // These values depend only on pZipFolderInformation, so they are the same on
                    // every iteration.
                    pDirRoot = new DirectoryInfo(pZipFolderInformation.BaseRootPath);
                    szFolderFormBase = Path.Combine(pDirRoot.Name, pZipFolderInformation.AdditionalRelativeFromRootPath ?? string.Empty);
                    szSourceSubDirPathInMemory = Path.Combine(pZipFolderInformation.BaseRootPath, pZipFolderInformation.AdditionalRelativeFromRootPath ?? string.Empty);
                    // A trailing separator makes the Substring below drop it too, so relative
                    // names do not begin with a separator.
                    if (szSourceSubDirPathInMemory[szSourceSubDirPathInMemory.Length - 1] != Path.DirectorySeparatorChar)
                    {
                        szSourceSubDirPathInMemory += Path.DirectorySeparatorChar;
                    }
                    
                    //Works for files in one root folder
                    szFileNameRelCrpPath = szSourceFullPathInMemory2.Substring(szSourceSubDirPathInMemory.Length);//Crop source full path so that all files of the directory will be in the root (\etc\files....) in the zip
                    szFileNameInsideZipTempSlashes = Path.Combine(szFolderFormBase, szFileNameRelCrpPath);
                                                                                                                         //Change \ to / so it will be understandable by surver.
                    szFileNameInsideZip = ZipEntry.CleanName(szFileNameInsideZipTempSlashes);

                    ZipEntry pZipEntry = new ZipEntry(szFileNameInsideZip);



                    currentFileAttributes = File.GetAttributes(szSourceFullPathInMemory2);
                    // Hidden is tested with a mask because attributes combine flags; for example,
                    // Hidden | Archive still counts as hidden.
                    bool isExcluded = (currentFileAttributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                    if (isExcluded)
                    {
                        continue;
                    }

                    // Only files that pass the hidden check get here, so skipped files leave no
                    // empty entry.
                    a_pZipOutputStream.PutNextEntry(pZipEntry);

                    byte[] pDataBuffer = null;
                    // FileShare.ReadWrite allows reading files that another process still has open
                    // for writing, such as active logs; the whole file is loaded into memory
                    // before it is written to the entry.
                    using (FileStream fs = new FileStream(szSourceFullPathInMemory2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        pDataBuffer = new byte[fs.Length];
                        fs.Read(pDataBuffer, 0, pDataBuffer.Length);
                    }
                    a_pZipOutputStream.Write(pDataBuffer, 0, pDataBuffer.Length);
                    a_pZipOutputStream.CloseEntry();
                }
            }
            catch (Exception exc)
            {
                szLogMesage = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), exc.Message);
                Log4cplus.ERROR_LogMessage(szLogMesage);
                bResult = false;
            }

            return bResult;
        }


    }
}
