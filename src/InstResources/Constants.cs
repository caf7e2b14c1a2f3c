namespace InstResources
{
    public static class Constants
    {
        /// <summary>
        /// Folder of the installer's own files inside the product's folder.
        /// </summary>
        public const string Folder_System = "System";

        /// <summary>
        /// File holding the record of the installed files: a path line, then its type mark.
        /// </summary>
        public const string FILE_FileRecordList = "Files.lst";

        public const string FolderIndicator = "Directory";

        public const string FileIndicator = "File";
    }
}
