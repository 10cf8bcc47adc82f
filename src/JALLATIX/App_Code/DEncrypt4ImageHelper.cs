using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 加密图片的解密（DES，CBC，PKCS7，Key = IV = 密钥字符串 UTF-8 的前 8 个字节）
/// </summary>
public class DEncrypt4ImageHelper
{
    /// <summary>
    /// 解密 inFile，把图片写到 outFile
    /// </summary>
    /// <param name="inFile">加密的图片文件</param>
    /// <param name="outFile">解密后的图片文件</param>
    /// <param name="key">密钥</param>
    public static void DecryptFile(string inFile, string outFile, string key)
    {
        // Key and IV are both the first 8 UTF-8 bytes of key; extra bytes are ignored. A key
        // shorter than 8 bytes makes Array.Copy throw.
        byte[] bKey = new byte[8];
        Array.Copy(Encoding.UTF8.GetBytes(key), bKey, 8);

        DESCryptoServiceProvider Dcsp = new DESCryptoServiceProvider();
        using (FileStream fin = new FileStream(inFile, FileMode.Open, FileAccess.Read))
        using (FileStream fout = new FileStream(outFile, FileMode.Create, FileAccess.Write))
        using (CryptoStream cs = new CryptoStream(fout, Dcsp.CreateDecryptor(bKey, bKey), CryptoStreamMode.Write))
        {
            // Closing the CryptoStream at the end of the using block writes the final block and
            // removes the PKCS7 padding. outFile is created before decrypting, so a failure can
            // leave a partial file.
            fin.CopyTo(cs);
        }
    }
}
