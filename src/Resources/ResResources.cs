namespace InstInterface.Resources
{
    /// <summary>
    /// Texts of the copy actions.
    /// </summary>
    internal static class ResResources
    {
        internal const string CopyingFiles = "Copying files...";
        internal const string CopyingFile = "Copying file ";
        internal const string Error = "Error in ";
        internal const string CopyFilesFailed = "Copying files failed.";
        internal const string RemovingFile = "Removing file ";
        internal const string FromPath = " from the target folder...";
        internal const string RollingBack = "Rolling back copied files.";
    }
}
