namespace TELTATRO.Common.SimpleLogging.Helpers {
    /// <summary>
    /// This class can be used to abstract connection string keywords for partner DBs that
    /// sometimes might append out passwords to connection strings
    /// </summary>
    public static class ConnectionStringKeywords {
        /// <summary>
        /// Each keyword includes its trailing '=', so a match ends where the password value begins.
        /// </summary>
        public static string Sql = "Password=";
        public static string MySql = "Pwd=";
        public static string HideChars = "**********";
    }
}
