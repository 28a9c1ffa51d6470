/*
 * Holds three settable values, filter patterns, a base root path and a path relative to that root,
 * with no checks or logic of its own.
 */
using System.Management;
using System.Runtime.InteropServices.ComTypes;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    class ZipFolderInformation
    {
      

        protected string[] m_filtersArr;

        protected string m_szBaseRootPath;

        protected string m_szAdditionalRelativeFromRootPath;


        /// <summary>
        /// The setter stores the array reference itself, so later changes the caller makes to that
        /// array are visible through the getter.
        /// </summary>
        public string[] FiltersArr
        {
            get { return m_filtersArr; }
            set { m_filtersArr = value; }
        }

        public string BaseRootPath
        {
            get { return m_szBaseRootPath; }
            set { m_szBaseRootPath = value; }
        }

        public string AdditionalRelativeFromRootPath
        {
            get { return m_szAdditionalRelativeFromRootPath; }
            set { m_szAdditionalRelativeFromRootPath = value; }
        }

    }

}
