namespace EvnoVel
{
    /// <summary>
    /// Configuration keys; ShowSendToNorroroConfirmation set to "1" turns on the confirmation form
    /// after a send.
    /// </summary>
    public enum ConfigKey
    {
        CalLastImportDate,
        CalItemType,
        CalRecurringItemUploadInterval,
        CalRecurringItemUploadUnit,
        CalRefresh,
        CalRefreshBack,
        CalRefreshExit,
        CalRefreshForw,
        CalRefreshLoad,
        CalRefInterval,
        CalSendFreeTimeAppointments,
        CalToDoActionType,
        CalToDoActionTypeID,
        CalUpdateInterval,
        CalUpdateUnit,
        ConAcctOwn,
        ConRefresh,
        ConRefreshExit,
        ConRefreshLoad,
        LogLevel,
        QueryTimeOut,
        ShowSendToNorroroConfirmation,
        UseSSL,
        Version
    }
}
