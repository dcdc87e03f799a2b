/*
 * Wraps the kernel32 private-profile (INI file) functions in static helpers that write, delete and
 * read string values, taking the INI file's full path as the first argument. Writes and deletes go
 * through WritePrivateProfileString and report success as a bool. Reads go through
 * GetPrivateProfileString into a fixed byte buffer that is then decoded to a string.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Evvanix.Common
{
    public class EcIni
    {
        /// <summary>
        /// The ANSI ("A") entry points are bound, so strings are marshalled as system code page
        /// text rather than UTF-16.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileIntA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int GetPrivateProfileInt(string lpApplicationName, string lpKeyName, int nDefault, string lpFileName);   //读整型数基
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileStringA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, byte[] lpReturnedString, int nSize, string lpFileName);   //读字符基
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileSectionA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpReturnedString, int nSize, string lpFileName);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileSectionNamesA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileStringA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);  //写基
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileSectionA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int WritePrivateProfileSection(string lpAppName, string lpString, string lpFileName);//写区域

        //下面是对WinApi进行了封装的方法
        public static bool SetValue(string FullName, string Section, string Key, string Value)
        {//写基
            int ss = WritePrivateProfileString(Section, Key, Value, FullName);
            // The API returns zero on failure, and any nonzero result is reported as true.
            if (ss == 0)
            {
                return false; 
            }
            return true;
        }
        public static bool DelSection(string FullName, string Section)
        {//删除 区 本方法用于,Key参数为null时,删除指定的块
            // A null key makes the API remove the whole section with all its keys.
            int ss = WritePrivateProfileString(Section, null, null, FullName);
            if (ss == 0)
            {
                return false;
            }
            return true;
        }
        public static bool DelKey(string FullName, string Section, string Key)
        {//删除 区中的 键
            // A null value removes only this key and leaves the rest of the section.
            int ss = WritePrivateProfileString(Section, Key, null, FullName);
            if (ss == 0)
            {
                return false;
            }
            return true;
        }
        public static string GetValue(string FullName, string Section, string Key)
        {
            // The value that can be read is bounded by these 32768 bytes, and the API truncates
            // anything longer.
            byte[] buff = new byte[32768];
            int ans = GetPrivateProfileString(Section, Key, "", buff, buff.Length, FullName);
            // Zero copied characters covers a missing key or section and an empty value alike,
            // because the default passed in is also empty.
            if (ans == 0)
            {
                return "";
            }
            else
            {
                string ss = Encoding.Default.GetString(buff);
                // new char[1] holds a single '\0', so Trim strips the NUL padding left in the
                // unused tail of the zero-filled buffer.
                char[] cc = new char[1];
                return ss.Trim(cc);
            }

        }//end GetValue
    }//end EcIni
}
