namespace IMLibrary4.Net
{
    /// <summary>
    /// Kind of a protocol message (Element.type).
    /// </summary>
    public enum type
    {
        RequestImageFile,
        ResponseImageFile,
        RequestImageFileInfoAgain,
        ResponseFinishFile
    }
}
