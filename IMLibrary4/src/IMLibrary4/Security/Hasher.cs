/*
 * Computes SHA-1 or MD5 digests of a file's contents or of a byte array and returns them as
 * uppercase hexadecimal strings with no separators. The file methods open the file through
 * GetHashFS, hash the whole stream and close it in a finally block. Each public method returns an
 * empty string if anything inside its try block throws.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace IMLibrary4.Security
{
    public sealed class Hasher
    {
        /// <summary>
        /// The only constructor is private, so the class is used only through its static methods.
        /// </summary>
        private Hasher()
        {
        }

        /// <summary>
        /// Returns the UTF-16 little-endian bytes of the text, two bytes per character, e.g. "A"
        /// gives 0x41, 0x00.
        /// </summary>
        private static byte[] GetByteHash(string strText)
        {
            UnicodeEncoding textConverter = new UnicodeEncoding(); 
            return textConverter.GetBytes(strText); 
        }
        private static FileStream GetHashFS(string fullpathName)
        {
            // FileShare.ReadWrite lets the file be hashed while another handle has it open for
            // reading or writing.
            return new FileStream(
                       fullpathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// 返回用sha1加密的文件
        /// </summary>
        /// <param name="pathName">文件路径</param>
        /// <returns>加密后字符串</returns>
        public static string GetSHA1Hash(string pathName)
        {
            string strResult = "";
            string strHashData = "";

            byte[] arrbytHashValue;
            FileStream oFileStream = null;

            System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();

            try {
                oFileStream = GetHashFS(pathName);
                arrbytHashValue = sha1.ComputeHash(oFileStream);

                // BitConverter.ToString gives uppercase byte pairs joined by dashes, e.g.
                // "0A-FF-..."; removing the dashes leaves 40 characters for SHA-1.
                strHashData = System.BitConverter.ToString(arrbytHashValue);

                strHashData = strHashData.Replace("-", "");

                // Only reached when opening and hashing both succeed; otherwise the empty catch
                // leaves strResult at its initial empty value.
                strResult = strHashData;
            } catch { }
            finally
            {
                // The stream is null when GetHashFS itself threw, so there is nothing to close.
                if (oFileStream != null)
                    oFileStream.Close();
            }
            return strResult;
        }
        /// <summary>
        /// 返回用md5加密的文件
        /// </summary>
        /// <param name="pathName">文件路径</param>
        /// <returns>加密后字符串</returns>
        public static string GetMD5Hash(string pathName)
        {
            string strResult = "";
            string strHashData = "";

            byte[] arrbytHashValue;
            System.IO.FileStream oFileStream = null;

            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher
                                  = new System.Security.Cryptography.MD5CryptoServiceProvider();
            try
            {

                oFileStream = GetHashFS(pathName);

                arrbytHashValue = md5Hasher.ComputeHash(oFileStream);

                strHashData = System.BitConverter.ToString(arrbytHashValue);

                // An MD5 digest is 16 bytes, so the result is 32 hex characters.
                strHashData = strHashData.Replace("-", "");

                strResult =strHashData;
            }
            catch { }
            finally
            {
                if (oFileStream != null)
                    oFileStream.Close();
            }

            return strResult;
        }

        public static string GetMD5Hash(byte[] data)
        {
            string strResult = "";
            string strHashData = "";

            byte[] arrbytHashValue;
           

            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher
                                  = new System.Security.Cryptography.MD5CryptoServiceProvider();
            try
            {
                // A null array throws ArgumentNullException here, which the catch turns into an
                // empty result.
                arrbytHashValue = md5Hasher.ComputeHash(data);

                strHashData = System.BitConverter.ToString(arrbytHashValue);

                strHashData = strHashData.Replace("-", "");

                strResult = strHashData;
            }
            catch { }

            return strResult;
        }

    }
}
