namespace IMLibrary4
{
    /// <summary>
    /// State of a file transfer, as the FileTransmit control shows it.
    /// </summary>
    public enum TransmitState
    {
        Transmitting,
        Connected,
        Transmited,
        ErrFile,
        Else_Transmiting,
        OutTime
    }
}
