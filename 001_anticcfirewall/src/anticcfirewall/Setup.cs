/*
 * Installs and removes an IIS ISAPI filter whose folder also holds a COM-registered .NET library.
 * Installation first checks the folder layout and the files. It then registers the library with
 * regasm to produce a type library, caps every application pool at one worker process, grants
 * folder rights, replaces the filter entry and restarts IIS. Uninstallation unregisters the
 * library, deletes the filter and restarts IIS, then revokes registry and folder rights for the
 * pools' custom identities. Both return an empty string on success, or a user-facing message from
 * the first step that fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.DirectoryServices;

namespace anticcfirewall
{
    class Setup
    {
        public static string InstallGodIisFireWall()
        {
            string SetupDirectory = Assembly.GetExecutingAssembly().Location;
            // Cuts the file name off the assembly path and leaves the folder without a trailing
            // backslash, e.g. C:\a\b\app.exe gives C:\a\b.
            SetupDirectory = SetupDirectory.Substring(0, SetupDirectory.LastIndexOf(@"\"));
            string ParentDirectory = "";
            try
            {
                ParentDirectory = Directory.GetParent(SetupDirectory).FullName;
                // The folder must sit at least two levels below a drive root, so the parent that
                // later gets access rights is never the root itself. The thrown exception ends in
                // the same message as a failed GetParent.
                if (ParentDirectory == Directory.GetDirectoryRoot(SetupDirectory))
                {
                    throw new Exception();
                }
            }
            catch
            {
                return @"目录结构结构不正确,请把软件单独放置如下目录：C:\evvanix\antisql\";
            }
            // The parent may hold only this one folder, because rights are granted on the whole
            // parent below.
            if (Directory.GetDirectories(ParentDirectory).Length > 1)
            {
                return "软件上级目录中不能有其他目录！\r\n请把软件单独放置如下目录：C:\\evvanix\\antisql\\";
            }

            if (!File.Exists(SetupDirectory + @"\GodIisFireWall.dll") || !File.Exists(SetupDirectory + @"\EvvaNix_ISAPI.dll"))
            {
                return "程序文件不完整,建议重新下载。";
            }
            if (!Directory.Exists(@"C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727"))
            {
                return "程序只在Windows 2003+.Net 2.0中测试通过！\r\n如有异常请联系技术QQ 10000001";
            }
            string FrameWorkPath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            FrameWorkPath = @"C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\";
            // Deleting the old type library first means the existence check after regasm shows
            // whether this run produced it.
            File.Delete(SetupDirectory + @"\GodIisFireWall.tlb");

            // Runs regasm and waits for it to finish: /tlb writes the type library next to the DLL
            // and /codebase records the DLL's location.
            SynchronizationRun(FrameWorkPath + @"regasm.exe", @"""" + SetupDirectory + @"\GodIisFireWall.dll"" /tlb:""" + SetupDirectory + @"\GodIisFireWall.tlb"" /codebase", true);
            if (!File.Exists(SetupDirectory + @"\GodIisFireWall.tlb"))
            {
                return "注册GodIisFireWall失败!";
            }
            string[] AppPoolUserName;
            // Passing true also sets MaxProcesses to 1 on every pool where it differs.
            if (ConfigAppPool(out AppPoolUserName, true) != 0)
            {
                return "应用程序池操作失败!";
            }
            string[] UserNames = new string[] { "IIS_WPG", "Users" };
            // Rights go to the parent folder with inheritance, so they reach this folder and its
            // files; SetDirOrFilesAccess also adds IIS_WPG itself.
            if (SetDirOrFilesAccess(ParentDirectory, UserNames, true) != 0)
            {
                return "文件夹权限设置失败";
            }
            // Any existing filter is removed first, with its result ignored, so CreateFilter takes
            // its creation path instead of returning 1.
            DeleteFilter("AntiSqlInjection");
            if (CreateFilter("AntiSqlInjection", "AntiSqlInjection Filter", SetupDirectory + @"\EvvaNix_ISAPI.dll") != 0)
            {
                return "创建AntiSqlInjection_Filter失败!\r\n请检查IIS工作状态！";
            }
            // iisreset is started without waiting, so the method returns before IIS has finished
            // restarting.
            ProcessStartInfo psi = new ProcessStartInfo("iisreset");
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(psi);
            return "";
        }

        public static string UninstallGodIisFireWall()
        {
            // The folder comes from anticc.FilterPath instead of the running assembly; the same
            // layout checks as installation follow.
            string SetupDirectory = anticc.FilterPath;
            string ParentDirectory = "";
            try
            {
                ParentDirectory = Directory.GetParent(SetupDirectory).FullName;
                if (ParentDirectory == Directory.GetDirectoryRoot(SetupDirectory))
                {
                    throw new Exception();
                }
            }
            catch
            {
                return "目录结构被改变";
            }

            if (Directory.GetDirectories(ParentDirectory).Length > 1)
            {
                return "父目录中包含有其他目录";
            }
            if (!File.Exists(SetupDirectory + @"\GodIisFireWall.dll") || !File.Exists(SetupDirectory + @"\GodIisFireWall.dll"))
            {
                return "缺少必要文件或本程序不在安装目录下";
            }
            string FrameWorkPath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            // Unregisters the library with the regasm found in the running framework's directory;
            // its result is not checked.
            SynchronizationRun(FrameWorkPath + @"regasm.exe", @"""" + SetupDirectory + @"\GodIisFireWall.dll"" /unregister /codebase", true);
            string[] AppPoolUserName;
            // With false, only the identities of pools whose AppPoolIdentityType is 3 are
            // collected, and MaxProcesses is left unchanged.
            if (ConfigAppPool(out AppPoolUserName, false) != 0)
            {
                return "应用程序池操作失败!";
            }
            if (DeleteFilter("AntiSqlInjection") != 0)
            {
                return "停用防火墙失败!\r\n请检查IIS工作状态！";
            }
            ProcessStartInfo psi = new ProcessStartInfo("iisreset");
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(psi);
            // A registry result of 2 is treated like success, so folder rights are still revoked.
            // Any other nonzero code stops here, after IIS has already been reset.
            switch (Setup.SetRegAccess(AppPoolUserName, false))
            {
                case 0:
                case 2:
                    // AppPoolUserName is null when no pool matched, and the ACL method then edits
                    // only the IIS_WPG entry.
                    if (Setup.SetDirOrFilesAccess(ParentDirectory, AppPoolUserName, false) != 0)
                    {
                        return "文件夹权限设置失败";
                    }
                    return "";
                default:
                    return "注册表权限设置失败";
            }
        }

        #region API & DLL
        [DllImport("advapi32", EntryPoint = "GetNamedSecurityInfoA", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern uint GetNamedSecurityInfo(string pObjectName, uint ObjectType, uint SecurityInfo, IntPtr pSidOwner, IntPtr pSidGroup, out IntPtr pDacl, IntPtr pSacl, out IntPtr pSecurityDescriptor);

        [DllImport("advapi32", EntryPoint = "BuildExplicitAccessWithNameA", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern void BuildExplicitAccessWithName(ref Setup.EXPLICIT_ACCESS pExplicitAccess, System.Text.StringBuilder pTrusteeName, uint AccessPermissions, uint AccessMode, uint Inheritance);

        [DllImport("advapi32", EntryPoint = "SetEntriesInAclA", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern uint SetEntriesInAcl(uint cCountOfExplicitEntries, ref Setup.EXPLICIT_ACCESS pListOfExplicitEntries, IntPtr OldAcl, out IntPtr NewAcl);

        [DllImport("advapi32", EntryPoint = "SetNamedSecurityInfoA", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern uint SetNamedSecurityInfo(string pObjectName, uint ObjectType, uint SecurityInfo, IntPtr psidOwner, IntPtr psidGroup, IntPtr pDacl, IntPtr pSacl);

        [DllImport("advapi32", EntryPoint = "GetExplicitEntriesFromAclA", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern uint GetExplicitEntriesFromAcl(IntPtr pacl, out uint pcCountOfExplicitEntries, out uint pListOfExplicitEntries);

        [DllImport("advapi32", EntryPoint = "LookupAccountSidW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool LookupAccountSid([In, MarshalAs(UnmanagedType.LPTStr)] string SystemName, Int32 pSid, [Out, MarshalAs(UnmanagedType.LPTStr)] System.Text.StringBuilder UserName, ref Int32 cbUser, System.Text.StringBuilder DomainName, ref Int32 cbDomain, out Int32 puUse);

        [DllImport("kernel32", EntryPoint = "RtlMoveMemory", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int CopyMemory(out uint Destination, uint Source, uint Length);

        [DllImport("kernel32", EntryPoint = "RtlZeroMemory", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int ZeroMemory(out Setup.EXPLICIT_ACCESS Destination, int Length);

        [DllImport("kernel32", EntryPoint = "LocalFree", ExactSpelling = true, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int LocalFree(int hMem);

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        struct EXPLICIT_ACCESS
        {
            public uint grfAccessPermissions;
            public uint grfAccessMode;
            public uint grfInheritance;
            public Setup.TRUSTEE Trustee;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        struct TRUSTEE
        {
            public int pMultipleTrustee;
            public int MultipleTrusteeOperation;
            public int TrusteeForm;
            public int TrusteeType;
            public int ptstrName;
        }
        #endregion

        #region 过程函数

        /// <summary>
        /// Starts a process and blocks until it exits, so callers can check files it produced right
        /// after the call returns.
        /// </summary>
        public static void SynchronizationRun(string FileName, string Arguments, bool HiddenWindow)
        {
            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo(FileName, Arguments);
            if (HiddenWindow)
            {
                psi.WindowStyle = ProcessWindowStyle.Hidden;
            }
            p.StartInfo = psi;
            p.Start();
            p.WaitForExit();
            p.Close();
        }

        /// <summary>
        /// Reads the DACL of the AppPatch registry key and merges in one entry for IIS_WPG plus one
        /// per name, then writes the result back. It returns 0, or the first nonzero status from
        /// any advapi32 call.
        /// </summary>
        public static uint SetRegAccess(string[] UserNames, bool AddAccess)
        {
            const string RegistryPath = @"MACHINE\Software\Microsoft\.NETFramework\Policy\AppPatch";
            IntPtr DACL = IntPtr.Zero;
            IntPtr pSecurityDescriptor = IntPtr.Zero;
            IntPtr NewDACL = IntPtr.Zero;
            StringBuilder UserName = new StringBuilder("IIS_WPG");
            // Removal keeps an access mask of 0, so the entries it builds carry no rights.
            uint Access = 0, Mode = 2, ret, Inheritance = 2;
            if (AddAccess)
            {
                Access = 0x000F003F;
                Mode = 1;
            }
            Setup.EXPLICIT_ACCESS EA;
            // Object type 4 is used with this MACHINE-prefixed registry path. The returned DACL
            // pointer points into pSecurityDescriptor.
            ret = GetNamedSecurityInfo(RegistryPath, 4, 4, IntPtr.Zero, IntPtr.Zero, out DACL, IntPtr.Zero, out pSecurityDescriptor);
            if (ret != 0)
            {
                return ret;
            }
            // Clears the 32-byte struct (three uints plus a five-int trustee: 12 + 20 bytes)
            // before the first build.
            ZeroMemory(out EA, 32);
            BuildExplicitAccessWithName(ref EA, UserName, Access, Mode, Inheritance);
            // SetEntriesInAcl returns a newly allocated ACL that merges the entry into the old one
            // and leaves DACL untouched.
            ret = SetEntriesInAcl(1, ref EA, DACL, out NewDACL);
            if (ret != 0)
            {
                return ret;
            }
            if (UserNames != null)
            {
                for (int i = 0; i < UserNames.Length; i++)
                {
                    BuildExplicitAccessWithName(ref EA, new StringBuilder(UserNames[i]), Access, Mode, Inheritance);
                    // Each pass feeds the previous result back in, so entries pile up: two names
                    // give three merges, counting the IIS_WPG one.
                    ret = SetEntriesInAcl(1, ref EA, NewDACL, out NewDACL);
                    if (ret != 0)
                    {
                        return ret;
                    }
                }
            }
            // Only the DACL is written; the owner, group and SACL arguments stay zero.
            ret = SetNamedSecurityInfo(RegistryPath, 4, 4, IntPtr.Zero, IntPtr.Zero, NewDACL, IntPtr.Zero);
            if (ret != 0)
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// Runs the same sequence as SetRegAccess on a file-system path with object type 1, and
        /// returns 0 or the first nonzero status.
        /// </summary>
        public static uint SetDirOrFilesAccess(string CurrentDirectory, string[] UserNames, bool AddAccess)
        {
            IntPtr DACL = IntPtr.Zero;
            IntPtr pSecurityDescriptor = IntPtr.Zero;
            IntPtr NewDACL = IntPtr.Zero;
            StringBuilder UserName = new StringBuilder("IIS_WPG");
            // ContainerInherit | ObjectInherit is 1 | 2 = 3, so each entry is inherited by both
            // subfolders and files.
            uint Access = 0, Inheritance = (uint)System.Security.AccessControl.InheritanceFlags.ContainerInherit | (uint)System.Security.AccessControl.InheritanceFlags.ObjectInherit, Mode = 2, ret;
            if (AddAccess)
            {
                // Without AddAccess, Access stays 0 and the built entries grant nothing.
                Access = 0x1201BF;  
                Mode = 1;
            }
            Setup.EXPLICIT_ACCESS EA;
            ret = GetNamedSecurityInfo(CurrentDirectory, 1, 4, IntPtr.Zero, IntPtr.Zero, out DACL, IntPtr.Zero, out pSecurityDescriptor);
            if (ret != 0)
            {
                return ret;
            }
            ZeroMemory(out EA, 32);
            BuildExplicitAccessWithName(ref EA, UserName, Access, Mode, Inheritance);
            ret = SetEntriesInAcl(1, ref EA, DACL, out NewDACL);
            if (ret != 0)
            {
                return ret;
            }
            if (UserNames != null)
            {
                for (int i = 0; i < UserNames.Length; i++)
                {
                    BuildExplicitAccessWithName(ref EA, new StringBuilder(UserNames[i]), Access, Mode, Inheritance);
                    ret = SetEntriesInAcl(1, ref EA, NewDACL, out NewDACL);
                    if (ret != 0)
                    {
                        return ret;
                    }
                }
            }
            ret = SetNamedSecurityInfo(CurrentDirectory, 1, 4, IntPtr.Zero, IntPtr.Zero, NewDACL, IntPtr.Zero);
            if (ret != 0)
            {
                return ret;
            }
            return 0;
        }

        #endregion

        #region 函数

        /// <summary>
        /// 创建应用程序筛选器。
        /// </summary>
        /// <param name="FilterName">在IIS管理器中筛选器的字符串标识符</param>
        /// <param name="FilterDescription">筛选器的显示名称，属性“FilterDescription”指定。</param>
        /// <param name="FilterPath">筛选器动态链接库的完整路径。</param>
        /// <returns>创建成功返回0，筛选器已存在返回1，操作失败返回2</returns>
        private static int CreateFilter(string FilterName, string FilterDescription, string FilterPath)
        {
            try
            {
                DirectoryEntry Filters = new DirectoryEntry("IIS://localhost/W3SVC/Filters");
                try
                {
                    // If Find succeeds the filter already exists and 1 is returned. The catch
                    // below handles the not-found case by creating the filter, and any other
                    // exception reaches the outer catch and returns 2.
                    Filters.Children.Find(FilterName, "IIsFilter").Close();
                    Filters.Close();
                    return 1;
                }
                catch (DirectoryNotFoundException)
                {
                    DirectoryEntry NewFilter = Filters.Children.Add(FilterName, "IIsFilter");
                    NewFilter.Properties["FilterDescription"].Value = FilterDescription;
                    NewFilter.Properties["FilterPath"].Value = FilterPath;
                    NewFilter.Properties["FilterEnabled"].Value = true;
                    // SetInfo commits the new filter's properties to the metabase before the load
                    // order is edited.
                    NewFilter.Invoke("SetInfo", new object[] { });
                    string LoadOrder = (string)Filters.Properties["FilterLoadOrder"].Value;
                    // Trailing commas are trimmed so appending never leaves an empty slot, e.g.
                    // "A,B," becomes "A,B" and then "A,B,AntiSqlInjection".
                    LoadOrder = LoadOrder.TrimEnd(new char[] { ',' });
                    if (LoadOrder == "")
                    {
                        LoadOrder = FilterName;
                    }
                    else
                    {
                        LoadOrder = LoadOrder + "," + FilterName;
                    }
                    Filters.Properties["FilterLoadOrder"].Value = LoadOrder;
                    Filters.Invoke("SetInfo", new object[] { });
                    NewFilter.Close();
                    Filters.Close();
                    return 0;
                }
            }
            catch
            {
                return 2;
            }
        }

        /// <summary>
        /// 在IIS中删除指定筛选器。
        /// </summary>
        /// <param name="FilterName">在IIS管理器中筛选器的字符串标识符</param>
        private static int DeleteFilter(string FilterName)
        {
            // Removes the named filter and its name from FilterLoadOrder. Returns 0 on success,
            // and 1 on any exception, including when the filter is missing.
            DirectoryEntry Filters = null;
            try
            {
                Filters = new DirectoryEntry("IIS://localhost/W3SVC/Filters");
                // Find throws when the filter is missing; the catch then returns 1 and leaves the
                // load order unchanged.
                DirectoryEntry FilterToDelete = Filters.Children.Find(FilterName, "IIsFilter");
                Filters.Children.Remove(FilterToDelete);
                FilterToDelete.Close();
                string LoadOrder = (string)Filters.Properties["FilterLoadOrder"].Value;
                LoadOrder = LoadOrder.TrimEnd(new char[] { ',' });
                if (LoadOrder != "")
                {
                    // A trailing comma is added so every name, including the last, is followed by
                    // one and Replace can match "Name,". For example, "A,X" becomes "A,X," and
                    // then "A,".
                    if (!LoadOrder.EndsWith(","))
                    {
                        LoadOrder += ",";
                    }
                    LoadOrder = LoadOrder.Replace(FilterName + @",", "");
                }
                Filters.Properties["FilterLoadOrder"].Value = LoadOrder;
                Filters.Invoke("SetInfo", new object[] { });
                Filters.Close();
                return 0;
            }
            catch
            {
                if (Filters != null)
                    Filters.Close();
                return 1;
            }
        }

        /// <summary>
        /// Walks every application pool and collects WAMUserName for pools whose identity type is
        /// 3. With Config true it also sets MaxProcesses to 1 where it differs, committing each
        /// change with SetInfo. Returns 0 with the names (or null if none matched), or 1 with null
        /// on any exception.
        /// </summary>
        private static int ConfigAppPool(out string[] UserName,bool Config)
        {
            try
            {
                DirectoryEntry ApplicationPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
                StringBuilder Sb = new StringBuilder();
                foreach (DirectoryEntry AppPool in ApplicationPools.Children)
                {
                    if (((int)AppPool.Properties["AppPoolIdentityType"].Value) == 3)
                    {
                        Sb.Append(AppPool.Properties["WAMUserName"].Value + "|");
                    }
                    if (Config)
                    {
                        if ((int)AppPool.Properties["MaxProcesses"].Value != 1)
                        {
                            AppPool.Invoke("Put", new object[] { "MaxProcesses", 1 });
                            AppPool.Invoke("SetInfo", new object[] { });
                        }
                    }
                }
                if (Sb.Length != 0)
                {
                    // Each name was stored with a trailing '|', so the string is trimmed and then
                    // split, e.g. "a|b|" gives {"a","b"}.
                    UserName = Sb.ToString().Trim(new char[] { '|' }).Split(new char[] { '|' });
                }
                else
                {
                    UserName = null;
                }
                return 0;
            }
            catch
            {
                UserName = null;
                return 1;
            }
        }
        #endregion
    }
}
