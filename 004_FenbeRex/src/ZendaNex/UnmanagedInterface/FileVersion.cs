namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// The version parts of a file's version resource (filled from FileVersionInfo).
    /// </summary>
    public class FileVersion
    {
        public int FileMajorPart;
        public int FileMinorPart;
        public int FileBuildPart;
        public int FilePrivatePart;

        /// <summary>
        /// Free-form product version string; null when the file has no version resource.
        /// </summary>
        public string ProductVersion;
    }
}
