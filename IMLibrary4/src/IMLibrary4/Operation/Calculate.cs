namespace IMLibrary4.Operation
{
    public sealed class Calculate
    {
        /// <summary>
        /// Size in bytes as readable text, such as "1.5 MB".
        /// </summary>
        public static string GetSizeStr(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int i = 0;
            while (value >= 1024 && i < units.Length - 1)
            {
                value /= 1024;
                i++;
            }
            return value.ToString(i == 0 ? "0" : "0.##") + " " + units[i];
        }
    }
}
