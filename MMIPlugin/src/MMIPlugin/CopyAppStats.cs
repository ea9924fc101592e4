namespace MMIPlugin
{
    /// <summary>
    /// Status codes of an application copy, as CopyApplicationDlg shows them.
    /// </summary>
    public static class CopyAppStats
    {
        public const int WAITING = 0;
        public const int FAILED = 1;
        public const int SUCCESS = 2;
        public const int UNIT_DELETED = 3;
    }
}
