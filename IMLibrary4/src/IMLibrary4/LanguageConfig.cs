namespace IMLibrary4
{
    /// <summary>
    /// Texts the controls show.
    /// </summary>
    public class LanguageConfig
    {
        public static class UcLanguage
        {
            /// <summary>
            /// Folder of unfinished P2P downloads (p2pFileClient.Start), relative to the program.
            /// </summary>
            public static string FileTransmit_lblDownPath = "cache\\";
            public static string FileTransmit_lblStatueSend = "发送文件";
            public static string FileTransmit_lblStatueReceive = "接收文件";
            public static string FileTransmit_lblStateOffer = "直连(发起)";
            public static string FileTransmit_lblStateAnswer = "直连(应答)";
            public static string FileTransmit_lblStateRelay = "中转";
            public static string FileTransmit_lblStateOffline = "离线";
            public static string FileTransmit_ErrFile = "对方正在传输其它文件，请稍后再试。";
            public static string FileTransmit_ErrFile_Caption = "提示";
            public static string FileTransmit_sfFilter1 = "文件|*";
            public static string FileTransmit_sfFilter2 = "|所有文件|*.*";
            /// <summary>
            /// Prefixes, after the program's folder, of a received P2P and offline file's path.
            /// </summary>
            public static string FileTransmit_Recive = "";
            public static string FileTransmit_ReciveFolder = "";
        }
    }
}
