namespace Talmevio.GitInformation
{
    class GitInfo
    {
        /// <summary>
        /// Const values are copied into each use site when compiled.
        /// </summary>
        public const string BuildHashShort = "0E6BCB8";
        public const string BuildDescription = "2.2.11.1";
    }
}
