namespace IMLibrary4.Protocol
{
    /// <summary>
    /// Kind of an image file message (ImageFileMsg.MessageType).
    /// </summary>
    public enum MessageType
    {
    }
}
