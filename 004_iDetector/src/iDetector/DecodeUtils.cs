/*
 * Converts text between code pages by encoding a string in one page, converting the bytes, and
 * decoding them in the other.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
namespace iDetector
{
    public sealed class DecodeUtils
    {
        // GBK字符串转化为UTF8字符串  
        public static string GBKToUTF8(string txt)
        {
            // The input is encoded with the system default code page, so any character that page
            // cannot represent is replaced before the UTF-8 step.
            byte[] buff = Encoding.Default.GetBytes(txt);
            byte[] uc = Encoding.Convert(Encoding.Default, Encoding.UTF8, buff); //UTF8-byte-array  
            return Encoding.UTF8.GetString(uc);
        }

        // UTF8字符串转文GBK字符串  
        public static string UTF8ToGBK(string txt)
        {
            //GBK-Encoding  
            Encoding UTF8 = Encoding.GetEncoding("utf-8");
            Encoding GB2312 = Encoding.GetEncoding("gb2312");
            byte[] buff = UTF8.GetBytes(txt);
            buff = Encoding.Convert(UTF8, GB2312, buff);
            return GB2312.GetString(buff);

        }

    }
}
