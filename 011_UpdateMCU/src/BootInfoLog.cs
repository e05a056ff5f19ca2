namespace UpdateMCU
{

    // Do not change this information unless there is a new thing. Only add to it (Powers of 2)
    public enum BootInfoLog
    {
        /// <summary>
        /// Zero is the empty combination, so no flag may use it.
        /// </summary>
        None = 0,
        WasPE = 1,
        UserDataImport = 2,
        GUIUpdate = 4,
        NONET9 = 8,

    }
}
