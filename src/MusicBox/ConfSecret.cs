/*
 * Decrypts chart bytes with the fixed DES key and IV below and decodes the result as UTF-8. Every
 * exception is caught, so a null buffer, a length that is not a multiple of eight or bad padding
 * shows up to callers only as an empty string.
 */
using System.Security.Cryptography;
using System.Text;

namespace MusicBox
{
    // 谱子文件的解密: DES-CBC, PKCS7, 钥匙 ASCII "MBXCHART", IV {1,2,3,4,5,6,7,8}
    public static class ConfSecret
    {
        static byte[] m_Key = Encoding.ASCII.GetBytes("MBXCHART");
        static byte[] m_IV = { 1, 2, 3, 4, 5, 6, 7, 8 };

        // 返回 UTF-8 的 XML, 解不开返回 ""
        public static string Decrypt(byte[] buf)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] xml = des.CreateDecryptor(m_Key, m_IV).TransformFinalBlock(buf, 0, buf.Length);
                return Encoding.UTF8.GetString(xml);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
