/*
 * Exposes the request filter to COM clients through an IDispatch interface. Initialize must run
 * first to read the keyword lists and create the log object; Monitor is then called per request
 * and Dispose at shutdown. Monitor URL-decodes the query string and cookie, splits them into
 * values and looks for any configured keyword as a case-insensitive substring. The first hit is
 * logged through AntiSqlInLog, saved, and answered with a block page and HeadOff set. The keyword
 * lists live in static fields, and errors are appended to Data\Error.log with a stage label
 * instead of being thrown to the caller.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace anticcfirewall
{
    /// <summary>
    /// IDispatch-only interface. The DispId values fix the member IDs late-bound callers use, so
    /// callers that cache them depend on these numbers staying the same.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DataProcessing
    {
        [DispId(1)]
        bool Initialize(string AppPath);

        [DispId(2)]
        string Monitor(string SiteNumber, string HttpUrl, string QUERY_STRING, string HTTP_COOKIE,
                                string REMOTE_ADDR, string SERVER_NAME, string REQUEST_METHOD, out bool HeadOff);

        [DispId(3)]
        void Dispose();
    }

    /// <summary>
    /// COM clients create this class by its ProgId; AutoDispatch gives it a late-bound class
    /// interface.
    /// </summary>
    [ProgIdAttribute("DalveRa.DataProcessing")]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDispatch)]
    public class DataProcessing : _DataProcessing
    {
        /// <summary>
        /// Folder of the DLL, without a trailing backslash; every data and log path is built from
        /// it.
        /// </summary>
        private string AppPath;
        /// <summary>
        /// Block page HTML containing a bracketed reason marker that Monitor replaces on each hit.
        /// </summary>
        private string HeadOffPage;
        private AntiSqlInLog AntiSqlInLogFile;

        /// <summary>
        /// Starts as DateTime.MinValue (year 1), which Monitor reads as "no log loaded yet".
        /// </summary>
        private DateTime Today;

        /// <summary>
        /// Static, so every instance in the process shares the lists from the latest Initialize.
        /// Each list ends with '|' and is lowercased.
        /// </summary>
        private static string SQLInjectionGetKeyword;
        private static string SQLInjectionCookieKeyword;
        private static string SQLInjectionPostKeyword;

        // AppPath [IN]: DLL路径
        // 返回值: true成功 false失败
        // 功能: 初始化
        public bool Initialize(string AppPath)
        {
            // DebugStr names the current stage, so the error log line shows where initialization
            // failed.
            string DebugStr = "";
            try
            {
                DebugStr = "获取系统版本";
                // Returns false without logging unless the reported OS version is exactly 5.2.
                if (Environment.OSVersion.Version.Major != 5 || Environment.OSVersion.Version.Minor != 2)
                    return false;

                DebugStr = "打开配置文件";
                // Cuts the DLL file name off at the last backslash, e.g. C:\fw\filter.dll becomes
                // C:\fw. A path with no backslash makes Substring throw, and the catch logs it.
                this.AppPath = AppPath.Substring(0, AppPath.LastIndexOf('\\'));
                Config config = new Config(this.AppPath + @"\Data\data.xml");

                // Config signals a missing or unreadable file with a null ConfigDataSet.
                if (config.ConfigDataSet == null)
                    return false;

                DebugStr = "读取配置文件";
                // Only the first row is used. An empty table throws here and a DBNull column
                // throws on the string casts below; both are caught and logged.
                Object[] obj = config.ConfigDataSet.Tables["SQLInjection"].Rows[0].ItemArray;
                // The trailing '|' makes Split in Monitor yield an empty last entry, which Monitor
                // skips. For example, "Select|Union" becomes "select|union|" and splits into
                // select, union and "". Lowercasing here matches Monitor's lowercased input.
                SQLInjectionGetKeyword = (string)obj[0] + "|";
                SQLInjectionGetKeyword = SQLInjectionGetKeyword.ToLower();
                SQLInjectionCookieKeyword = (string)obj[1] + "|";
                SQLInjectionCookieKeyword = SQLInjectionCookieKeyword.ToLower();
                SQLInjectionPostKeyword = (string)obj[2] + "|";
                SQLInjectionPostKeyword = SQLInjectionPostKeyword.ToLower();
                config.Dispose();

                DebugStr = "建立日志目录";
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(this.AppPath + @"\Data\LogFiles\AntiSqlInLog"))
                    Directory.CreateDirectory(this.AppPath + @"\Data\LogFiles\AntiSqlInLog");
                
                DebugStr = "创建AntiSqlInLog数据对象";
                // The log object is created here, but no file is read until the first Monitor
                // call.
                this.AntiSqlInLogFile = new AntiSqlInLog();
                this.HeadOffPage =
@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN""
""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"" lang=""gb2312"" xml:lang=""gb2312"">
<head>
    <title>固盾IIS网站防火墙</title>
    <style type=""text/css"">
		<!--
		body {
			margin: 0px;
			scrollbar-base-color: #F5FBFF;
			scrollbar-arrow-color: #7AC4EA;
			font: 12px Tahoma, Verdana;
			background-color: #FFFFFF;
			color: #333333;
		}
		td {
			font: 12px Tahoma, Verdana;
		}
		a {
			text-decoration: none;
			color: #154BA0;
		}
		a:hover {
			text-decoration: underline;
		}
		.header {
			font: 12px Arial, Tahoma !important;
			font-weight: bold !important;
			font: 11px Arial, Tahoma;
			font-weight: bold;
			color: #154BA0;
			background: #C0E4F7;
			height: 30px;
			padding-left: 10px;
		}
		.header td {
			padding-left: 10px;
		}
		.header a {
			color: #154BA0;
		}
		.mainborder {
			clear: both;
			height: 8px;
			font-size: 0px;
			line-height: 0px;
			padding: 0px;
			background-color: #154BA0;
		}
		.headerline {
			font-size: 0px;
			line-height: 0px;
			padding: 0px;
			background: #F5FBFF;
		}
		.footerline div {
			background-color: #FFFFFF;
			position: relative;
			float: right;
			right: 40px;
		}

		.spaceborder {
			width: 100%;
			border: 1px solid #7AC4EA;
			padding: 1px;
			clear: both;
		}
		.maintable{
			width: 95%;
			font: 12px Tahoma, Verdana;
		}
		ul {
			font-size: 12px;
			color: #666666;
			margin-left: 12px;
		}
		li {
			margin-left: 22px;
		}
		pre {
			font-size: 12px;
			font-family: Courier, Courier New;
			font-weight: normal;
			color:#000000;
		}
		.code {
			background: #EFEFEF;
			border: 1px solid #CCCCCC;
		}
		.title {
			font-size: 16px;
			border-bottom: 1px dashed #999999;
			font-weight:bold; color:#333399;
		}
		.subtitle {
			font-size: 14px;
			font-weight: bold;
			color: #000000;
		}
		input, select, textarea {
		font: 12px Tahoma, Verdana;
		color: #333333;
		font-weight: normal;
		background-color: #F5FBFF;
		border: 1px solid #7AC4EA;
		}
		.checkbox, .radio {
		border: 0px;
		background: none;
		vertical-align: middle;
		height: 16px;
		}
		input {
		height: 21px;
		}
		.submitbutton {
		margin-top: 8px !important;
		margin-top: 6px;
		margin-bottom: 5px;
		text-align: left;
		}
		.bold {
		font-weight: bold;
		}
		.altbg1	{
		background: #F5FBFF;
		font: 12px Tahoma, Verdana;
		}
		td.altbg1 {
		border-bottom: 1px solid #BBE9FF;
		}
		.altbg2 {
		background: #FFFFFF;
		font: 12px Tahoma, Verdana;
		}
		td.altbg2 {
		border-bottom: 1px solid #BBE9FF;
		}
.STYLE1 {font-size: 14px}
.STYLE2 {font-size: 12px}
.STYLE3 {font-size: 12; font-weight: bold; color: #000000; }
.STYLE4 {font-size: 12}
		-->
		</style>
</head>
<body>
    <div class=""mainborder"">
    </div>
    <div class=""headerline"" style=""height: 6px"">
    </div>
    <center>
        <div class=""maintable"">
            <br>
            <div class=""spaceborder"">
                <table cellspacing=""0"" cellpadding=""4"" width=""100%"" align=""center"">
                    <tr>
                        <td class=""header"" colspan=""2"">
                            <div align=""left"" class=""STYLE1"">
                                固盾IIS网站防火墙 提示:</div>
                        </td>
                    </tr>
                    <tr>
                        <td bgcolor=""#F8F8F8"" align=""left"">
                            <strong>原因:</strong><b>[阻止原因]</b><b><font color=""red"">停止继续访问！</font></b></td>
                        <td bgcolor=""#F8F8F8"" align=""center"">
                            &nbsp;</td>
                    </tr>
                </table>
            </div>
            <br>
            <table width=""100%"" cellpadding=""0"" cellspacing=""0"" border=""0"">
                <tr>
                    <td>
                        <div align=""left"">
                            服务器网站反黑 防挂马 访问<a href=""http://www.vendor.example"">示例网</a><br />
                            固盾IIS网站防火墙:防注入、防攻击、防恶意下载、非法信息监控。<br />
                            售前咨询:QQ 100000 技术支持:QQ 100001 100002</div>
                    </td>
                </tr>
            </table>
        </div>
    </center>
    <tr>
        <td colspan=""3"" style=""padding: 1"">
            <table cellspacing=""0"" cellpadding=""4"" width=""100%"">
                <tr bgcolor=""#F5FBFF"">
                    <td align=""center"" class=""smalltxt"">
                        <font color=""#666666"">Copyright &copy; 2009-2012 LannoRen Incorporated. All rights reserved.
                            <a href=""http://www.vendor.example"" style=""color: #888888; text-decoration: none"">固盾IIS网站防火墙</a>.</font></td>
                </tr>
                <tr style=""font-size: 0px; line-height: 0px; spacing: 0px; padding: 0px; background-color: #698CC3"">
            </table>
        </td>
    </tr>
    </table><div class=""mainborder"" style=""height: 6px"">
    </div>
</body>
</html>";
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    // The log line holds a timestamp, the stage from DebugStr and the exception
                    // message. The inner try keeps a logging failure from escaping, and the method
                    // still returns false.
                    AppendTextToFile(this.AppPath + @"\Data\Error.log", DateTime.Now.ToString("yyyy年MM月dd日 HH:mm:ss") + " - 初始化错误 - " + DebugStr + @" [ " + ex.Message + @" ]" + "\r\n");
                }
                catch { }
            }
            return false;
        }

        // SiteNumber [IN]: 站点编号
        // HttpUrl [IN]: URL名字
        // QUERY_STRING [IN]: Querry信息
        // HTTP_COOKIE [IN]: cookie信息
        // REMOTE_ADDR [IN]: 客户端IP
        // SERVER_NAME [IN]: 服务器IP/域名
        // REQUEST_METHOD [IN]: GET/POST
        // HeadOff [OUT]: 直接阻止!!!
        // 返回值: string:""正常 否则为阻止页面
        // 功能: 监控IIS当前运行状况
        public string Monitor(string SiteNumber, string HttpUrl, string QUERY_STRING, string HTTP_COOKIE,
                                string REMOTE_ADDR, string SERVER_NAME, string REQUEST_METHOD, out bool HeadOff)
        {
            // At the GET stage DebugStr includes the raw query string, so the error log shows the
            // input that failed.
            string DebugStr = "";
            // This call sits outside the try, so anything it throws is not handled by the catch
            // below.
            HttpUrl = System.Web.HttpUtility.UrlDecode(HttpUrl);
            try
            {
                DebugStr = "更新所有日志";
                // True on the first call, because Today is year 1, and on the first call of each
                // new day.
                if (Today.CompareTo(DateTime.Today) < 0)
                {

                    int year = Today.Year;
                    Today = DateTime.Today;

                    // The daily file is named from the date in yyyyMMdd form with an .xml
                    // extension.
                    string path = AppPath + @"\Data\LogFiles\AntiSqlInLog\" + DateTime.Today.ToString("yyyyMMdd") + ".xml";
                    // Year 1 means nothing is loaded yet, so today's file is read and an existing
                    // log continues. Otherwise DateChange saves yesterday's rows to the old file
                    // and points Save at today's.
                    if (year == 1)
                        AntiSqlInLogFile.ReadDetailLog(path);
                    else
                        AntiSqlInLogFile.DateChange(path);
                }

                DebugStr = "合法化源数据";
                // A non-numeric site number throws, and the catch lets the request through with an
                // empty result.
                int siteNumber = Int32.Parse(SiteNumber);
                // HeadOff is an out parameter and must be set on every return path; the catch sets
                // it too.
                HeadOff = false;
                DateTime mytime = DateTime.Now;


                #region GET注入检测

                DebugStr = "检查GET注入预设列表" + QUERY_STRING;
                // The GET check runs for every request method, not only GET.
                if (QUERY_STRING.Length > 0)
                {
                    DebugStr = "合法化GET源数据";
                    // Decoding before the split means an encoded ampersand (%26) also separates
                    // values.
                    QUERY_STRING = System.Web.HttpUtility.UrlDecode(QUERY_STRING);

                    // Each part with '=' after its first character is cut from the '=' onward,
                    // keeping the '=': "id=1 and 1=1" becomes "=1 and 1=1", so parameter names are
                    // not scanned. Parts without '=', or starting with it, are scanned whole.
                    string[] getvaluelist = QUERY_STRING.Split('&');
                    if (getvaluelist.Length > 0)
                        for (int i = 0; i < getvaluelist.Length; i++)
                            if (getvaluelist[i].IndexOf("=") > 0)
                            {
                                int j = getvaluelist[i].IndexOf("=");
                                getvaluelist[i] = getvaluelist[i].Substring(j);
                            }

                    // Keywords form the outer loop and values the inner one, so the first keyword
                    // in config order found in any value decides the block. The message quotes
                    // that value.
                    string[] keywordarray = SQLInjectionGetKeyword.Split('|');
                    for (int i = 0; i < keywordarray.Length; i++)
                        if (getvaluelist.Length > 0)
                            for (int j = 0; j < getvaluelist.Length; j++)
                                if (keywordarray[i].Length > 0 && getvaluelist[j].ToLower().IndexOf(keywordarray[i]) >= 0)
                                {
                                    try
                                    {
                                        // The log key is the decoded URL joined with the client
                                        // address, so repeats from one client on one URL overwrite
                                        // a single row. SERVER_NAME goes into the ClientIP column
                                        // and the matched value into Query; Attack 1 and HeadOff
                                        // true mark the hit.
                                        AntiSqlInLogFile.ModifURLRequest(HttpUrl + REMOTE_ADDR, siteNumber, REQUEST_METHOD, SERVER_NAME, getvaluelist[j], 1, mytime, true);
                                        // Each hit rewrites the whole day's file. Logging errors
                                        // are swallowed, so the block still happens.
                                        AntiSqlInLogFile.Save();
                                    }
                                    catch
                                    {
                                    }
                                    HeadOff = true;
                                    // The matched value comes from the request and is HTML-encoded
                                    // before it is put into the page.
                                    return HeadOffPage.Replace("[阻止原因]", "检测到GET注入,特征： " + System.Web.HttpUtility.HtmlEncode(getvaluelist[j]));
                                }
                }
                #endregion GET注入检测

                #region COOKIE注入检测

                DebugStr = "检查Cookie注入预设列表";
                if (HTTP_COOKIE.Length > 0)
                {
                    DebugStr = "合法化Cookie源数据";
                    HTTP_COOKIE = System.Web.HttpUtility.UrlDecode(HTTP_COOKIE);

                    string[] cookievaluelist;
                    // Semicolons separate the usual Cookie header pairs. A cookie with no ';'
                    // after its first character is split on '&' instead.
                    if (HTTP_COOKIE.IndexOf(";") > 0)
                        cookievaluelist = HTTP_COOKIE.Split(';');
                    else
                        cookievaluelist = HTTP_COOKIE.Split('&');

                    if (cookievaluelist.Length > 0)
                        for (int i = 0; i < cookievaluelist.Length; i++)
                            try
                            {

                                // For a part with no '=', IndexOf gives -1, Substring throws, and
                                // the empty catch leaves the part whole. Otherwise the part is cut
                                // from the '=' onward, as in the GET check.
                                int k = cookievaluelist[i].IndexOf("=");
                                cookievaluelist[i] = cookievaluelist[i].Substring(k);
                            }
                            catch
                            {
                            }

                    // Uses the same keyword-first matching order as the GET check.
                    string[] keywordarray = SQLInjectionCookieKeyword.Split('|');
                    for (int i = 0; i < keywordarray.Length; i++)
                        for (int j = 0; j < cookievaluelist.Length; j++)
                            if (keywordarray[i].Length > 0 && cookievaluelist[j].ToLower().IndexOf(keywordarray[i]) >= 0)
                            {
                                try
                                {
                                    // Logs the whole decoded cookie string as the query, with
                                    // "Cookie" in the Method column.
                                    AntiSqlInLogFile.ModifURLRequest(HttpUrl + REMOTE_ADDR, siteNumber, "Cookie", SERVER_NAME, HTTP_COOKIE, 1, mytime, true);
                                    AntiSqlInLogFile.Save();
                                }
                                catch
                                {
                                }
                                HeadOff = true;
                                // The page names the matched keyword from the config, not the
                                // cookie value.
                                return HeadOffPage.Replace("[阻止原因]", "检测到COOKIE注入,特征： " + keywordarray[i]);
                            }
                }
                #endregion COOKIE注入检测

                // No keyword found: the empty string tells the caller to let the request pass.
                HeadOff = false;
                return "";
            }
            catch (Exception ex)
            {
                try
                {
                    // Any failure during the checks is logged, and the request passes unblocked.
                    AppendTextToFile(AppPath + @"\Data\Error.log", DateTime.Now.ToString("yyyy年MM月dd日 HH:mm:ss") + " - 运行中错误 - " + DebugStr + @" [ " + ex.Message + @" ]" + "\r\n");
                }
                catch { }
                HeadOff = false;
                return "";
            }
        }

        // 功能: 程序终止时使用, 释放资源
        public void Dispose()
        {
            // Releases the log dataset without saving; entries reach disk only through the Save
            // calls in Monitor and DateChange.
            try
            {
                if (AntiSqlInLogFile != null)
                    AntiSqlInLogFile.Dispose();
            }
            catch (Exception ex)
            {
                try
                {
                    AppendTextToFile(AppPath + @"\Data\Error.log", DateTime.Now.ToString("yyyy年MM月dd日 HH:mm:ss") + " - 结束时错误 - 释放资源 [ " + ex.Message + @" ]" + "\r\n");
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns null when the file cannot be opened. Otherwise it reads into an array sized to
        /// the file length with a single Read call.
        /// </summary>
        public static byte[] ReadBinFile(string FileName)
        {
            FileStream file;
            try
            {
                file = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
                return null;
            }

            BinaryReader r = new BinaryReader(file);
            byte[] binary = new byte[file.Length];

            r.Read(binary, 0, binary.Length);
            r.Close(); file.Close();
            return binary;
        }
        /// <summary>
        /// An unreadable file yields an empty string; bytes are decoded with the system ANSI code
        /// page.
        /// </summary>
        public static String ReadTextFile(string FileName)
        {
            byte[] binary = ReadBinFile(FileName);
            if (binary == null)
                return "";
            return Encoding.Default.GetString(binary, 0, binary.Length);
        }
        /// <summary>
        /// Returns false instead of throwing. Append false replaces the file; true adds to it,
        /// creating it if needed.
        /// </summary>
        public static bool WriteTextFile(string FileName, string Content, bool Append)
        {
            try
            {
                StreamWriter sw = new StreamWriter(FileName, Append, Encoding.Default);
                sw.Write(Content);
                sw.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Defaults to appending.
        /// </summary>
        public static bool WriteTextFile(string FileName, string Content)
        {
            return WriteTextFile(FileName, Content, true);
        }
        /// <summary>
        /// File.AppendText creates a missing file and writes UTF-8. Exceptions propagate, so every
        /// caller in this class wraps the call in its own try.
        /// </summary>
        public static void AppendTextToFile(string FilePath, string AppendText)
        {
            StreamWriter writer = File.AppendText(FilePath);
            writer.Write(AppendText);
            writer.Close();
        }
    }
}
