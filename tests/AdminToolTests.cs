using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using anticcfirewall;
using Xunit;

public class AdminToolTests
{
	/// <summary>
	/// The default GET list holds 19 words, ending with "declare".
	/// </summary>
	static readonly string[] DefaultGet = "?|;|and|(|)|exec|insert|select|delete|update|count|*|%|chr|mid|master|truncate|char|declare".Split('|');

	[Fact]
	public void Start_opens_the_window_with_the_lists_from_data_xml()
	{
		// The shipped data.xml ends each list with "declare", so this swap makes "waitfor" the
		// last entry of every list while GET keeps its 19 entries, proving the lists come from the
		// file.
		using (new AdminTool(AdminTool.ShippedDataXml.Replace("|declare<", "|waitfor<"), false))
		{
			// Main looks for this .NET 2.0 folder before it opens the window; the next test shows
			// it stopping without the folder.
			Directory.CreateDirectory(AdminTool.Framework20);
			string status = null;
			string[] get = null, cookie = null, post = null;
			// onWindow reads the controls and then closes the form, which ends Main's message loop
			// so Gui.Run can return.
			List<string> boxes = Gui.Run(() => AdminTool.Main(), delegate (Form f)
			{
				status = AdminTool.Find<Label>(f, "label_防护设置_当前状态").Text;
				get = AdminTool.Items(f, "listBox_过滤对象GET");
				cookie = AdminTool.Items(f, "listBox_过滤对象COOKIE");
				post = AdminTool.Items(f, "listBox_过滤对象POST");
				f.Close();
			});
			// A well-formed data.xml loads with no message box.
			Assert.Empty(boxes);
			Assert.Equal("防火墙未启用", status);
			Assert.Equal("waitfor", get.Last());
			Assert.Equal(19, get.Length);
			Assert.Equal("waitfor", cookie.Last());
			Assert.Contains("count", post);
			Assert.Contains("chr", post);
			Assert.Equal("waitfor", post.Last());
		}
	}

	[Fact]
	public void Start_without_the_dotnet_2_folder_stops_with_a_notice()
	{
		string cwd = Environment.CurrentDirectory;
		using (new AdminTool(AdminTool.ShippedDataXml, false))
		{
			// On Mono the Windows-style Framework20 string is a relative name, so moving the
			// current directory to an empty temp folder hides it from Main.
			Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			bool opened = false;
			List<string> boxes = Gui.Run(() => AdminTool.Main(), f => opened = true);
			Directory.Delete(Environment.CurrentDirectory);
			Environment.CurrentDirectory = cwd;
			Assert.Equal(new[] { "程序只在Windows 2003+.Net 2.0中测试通过！\r\n如有异常请联系技术QQ 12345678" }, boxes);
			Assert.False(opened);
		}
	}

	/// <summary>
	/// A null value writes no file; "&lt;Config/&gt;" is a file of the wrong shape. Both cases fall
	/// back to the defaults, each with its own notice.
	/// </summary>
	[Theory]
	[InlineData(null, "配置文件不存在，程序载入默认配置！\r\n设置完成后，请点击'保存设置'。")]
	[InlineData("<Config/>", "配置文件不正确，程序载入默认配置！\r\n设置完成后，请点击'保存设置'。")]
	public void Missing_or_wrong_data_xml_loads_the_defaults_with_a_warning(string dataXml, string warning)
	{
		using (AdminTool tool = new AdminTool(dataXml))
		{
			Assert.Equal(new[] { warning }, tool.Boxes);
			Assert.Equal(DefaultGet, tool.Items("listBox_过滤对象GET"));
			// The default COOKIE list has 13 words.
			Assert.Equal(13, tool.Items("listBox_过滤对象COOKIE").Length);
			Assert.Equal("exec|insert|select|delete|update|count|chr|mid|master|truncate|char|declare".Split('|'), tool.Items("listBox_过滤对象POST"));
		}
	}

	[Fact]
	public void Get_list_adds_deletes_clears_and_restores_the_defaults()
	{
		using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
		{
			Button delete = tool.Get<Button>("button_过滤对象GET_删除");
			ListBox list = tool.Get<ListBox>("listBox_过滤对象GET");
			// Empty text adds nothing. A word already in the list shows the exists notice and also
			// leaves the count at 19.
			tool.Add("GET", "");
			Assert.Equal(19, list.Items.Count);
			tool.Add("GET", "and");
			Assert.Equal(new[] { "该值已存在！" }, tool.Boxes);
			Assert.Equal(19, list.Items.Count);

			// Selecting and then clearing the selection leaves the delete button disabled, so the
			// checks below show that adding an item selects it and enables delete.
			list.SelectedIndex = 0;
			list.SelectedIndex = -1;
			Assert.False(delete.Enabled);
			tool.Add("GET", "xp_cmdshell");
			Assert.Empty(tool.Boxes);
			Assert.Equal("", tool.Get<TextBox>("textBox_过滤对象GET").Text);
			Assert.Equal("xp_cmdshell", list.SelectedItem);
			Assert.True(delete.Enabled);
			tool.Click("button_过滤对象GET_删除");
			Assert.DoesNotContain("xp_cmdshell", tool.Items("listBox_过滤对象GET"));

			tool.Click("button_过滤对象GET_清空");
			Assert.Empty(list.Items);
			tool.Click("button_过滤对象GET_默认");
			Assert.Equal(DefaultGet, tool.Items("listBox_过滤对象GET"));
		}
	}

	/// <summary>
	/// After the added "waitfor" is deleted, each list is back to its shipped size: 13 for COOKIE
	/// and 12 for POST.
	/// </summary>
	[Theory]
	[InlineData("COOKIE", 13)]
	[InlineData("POST", 12)]
	public void Cookie_and_post_lists_add_delete_and_clear(string list, int count)
	{
		using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
		{
			tool.Add(list, "waitfor");
			Assert.Equal("waitfor", tool.Get<ListBox>("listBox_过滤对象" + list).SelectedItem);
			Assert.True(tool.Get<Button>("button_过滤对象" + list + "_删除").Enabled);
			tool.Click("button_过滤对象" + list + "_删除");
			Assert.Equal(count, tool.Items("listBox_过滤对象" + list).Length);
			tool.Click("button_过滤对象" + list + "_清空");
			Assert.Empty(tool.Items("listBox_过滤对象" + list));
		}
	}

	[Fact]
	public void Save_is_refused_after_the_trial_and_behind_it_writes_data_xml()
	{
		using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
		{
			tool.Add("GET", "waitfor");
			// The save button refuses the change and leaves data.xml exactly as shipped.
			Assert.Equal(new[] { "已过试用期配置不能更改,请注册后使用！" }, tool.Click("button_保存设置"));
			Assert.Equal(AdminTool.ShippedDataXml, File.ReadAllText(AdminTool.DataXml));

			tool.Click("button_过滤对象POST_清空");
			// WriteConfigFile is called by reflection to reach the write that the refused button
			// never gets to.
			MethodInfo write = typeof(anticc).GetMethod("WriteConfigFile", BindingFlags.NonPublic | BindingFlags.Instance);
			Assert.Equal(new[] { "配置已更新，重启IIS后\r\n新的设置生效！" }, Gui.Run(() => write.Invoke(tool.Form, null)));
			// A second window reads the file just written. It shows no warning, GET has "waitfor"
			// appended, and POST is empty because it was cleared before the write.
			using (AdminTool again = new AdminTool(null, true))
			{
				Assert.Empty(again.Boxes);
				Assert.Equal(DefaultGet.Concat(new[] { "waitfor" }), again.Items("listBox_过滤对象GET"));
				Assert.Empty(again.Items("listBox_过滤对象POST"));
			}

			// Closing the second window removed Data\ again, so the write has nowhere to go.
			Assert.Equal(new[] { "更新配置出错！" }, Gui.Run(() => write.Invoke(tool.Form, null)));
		}
	}

	[Fact]
	public void Restart_iis_runs_iisreset_and_a_failure_says_to_restart_by_hand()
	{
		string site = Path.Combine(Path.GetTempPath(), "iis-" + Guid.NewGuid().ToString("N"));
		string install = Path.GetFullPath(Path.Combine(AdminTool.Build, "..", "..", "..", "..", "install"));
		Directory.CreateDirectory(Path.Combine(site, "Data"));
		foreach (string file in Directory.GetFiles(install))
			File.Copy(file, Path.Combine(site, Path.GetFileName(file)));
		File.Copy(Path.Combine(install, "Data", "data.xml"), Path.Combine(site, "Data", "data.xml"));
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		ProcessStartInfo start = new ProcessStartInfo("mono", "IisStandIn.exe " + port);
		start.UseShellExecute = false;
		start.WorkingDirectory = site;
		Process iis = Process.Start(start);
		string path = Environment.GetEnvironmentVariable("PATH");
		try
		{
			Assert.Contains("=1 and 1=1", Request(port));
			using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
			{
				Assert.Equal(new[] { "已通知IIS重启！" }, tool.Click("button_重启IIS服务"));
				Assert.True(iis.WaitForExit(20000));
				Assert.Contains("=1 and 1=1", Request(port));

				// With PATH cut down, iisreset cannot be found and the button reports the failure.
				Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");
				Assert.Equal(new[] { "重新启动IIS失败,请手动重启！" }, tool.Click("button_重启IIS服务"));
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", path);
			Process.Start("pkill", "-f \"IisStandIn[.]exe " + port + "$\"").WaitForExit();
			Directory.Delete(site, true);
		}
	}

	static string Request(int port)
	{
		for (int i = 0; ; i++)
			try
			{
				using (WebClient client = new WebClient())
					return client.DownloadString("http://127.0.0.1:" + port + "/news.asp?id=1%20and%201=1");
			}
			catch (WebException)
			{
				if (i == 100)
					throw;
				Thread.Sleep(200);
			}
	}

	[Fact]
	public void View_log_needs_the_file_of_the_chosen_date()
	{
		using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
		{
			// Log files are named yyyyMMdd.xml from the chosen date, so a file for the 3rd does
			// not satisfy a choice of the 2nd.
			tool.Get<DateTimePicker>("dateTimePicker_日志记录_选择日期").Value = new DateTime(2026, 1, 2);
			Directory.CreateDirectory(AdminTool.LogDir);
			File.WriteAllText(Path.Combine(AdminTool.LogDir, "20260103.xml"), "<Request/>");
			Assert.Equal(new[] { "选择日期没有日志文件！" }, tool.Click("button_日志记录_查看防注入日志"));
			File.WriteAllText(Path.Combine(AdminTool.LogDir, "20260102.xml"), "<Request/>");
			Assert.DoesNotContain("选择日期没有日志文件！", tool.Click("button_日志记录_查看防注入日志"));
		}
	}

	[Fact]
	public void Open_log_folder_without_the_folder_gives_a_notice()
	{
		using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
			Assert.Equal(new[] { "日志目录不存在,防火墙未启用日志纪录！" }, tool.Click("button_日志记录_打开防注入日志目录"));
	}

	[Fact]
	public void Clear_logs_deletes_only_the_xml_files_and_needs_the_folder()
	{
		using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
		{
			Assert.Equal(new[] { "日志目录不存在！" }, tool.Click("button_日志记录_清空防注入日志"));
			Directory.CreateDirectory(AdminTool.LogDir);
			File.WriteAllText(Path.Combine(AdminTool.LogDir, "20260102.xml"), "<Request/>");
			File.WriteAllText(Path.Combine(AdminTool.LogDir, "notes.txt"), "");
			// Clearing shows no message box when it succeeds; it deletes only the .xml files,
			// keeps notes.txt, and reports through the status label.
			Assert.Empty(tool.Click("button_日志记录_清空防注入日志"));
			Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(AdminTool.LogDir).Select(Path.GetFileName));
			Assert.Equal("已清空防注入日志！", tool.Get<Label>("label_日志记录_清空状态").Text);
		}
	}

	[Fact]
	public void Registration_info_opens_RegForm_unregistered()
	{
		using (AdminTool tool = new AdminTool(AdminTool.ShippedDataXml))
		{
			// IsReg is never set in these tests, so the dialog reads unregistered.
			tool.Click("button_注册信息");
			Form reg = Application.OpenForms.Cast<Form>().Single(f => f is RegForm);
			Assert.Equal("注册信息", reg.Text);
			Assert.Equal("本软件未注册", AdminTool.Find<Label>(reg, "label_注册信息_注册状态").Text);
			AdminTool.Find<Button>(reg, "button_注册信息_关闭").PerformClick();
			Assert.DoesNotContain(reg, Application.OpenForms.Cast<Form>());
		}
	}

	[Theory]
	[InlineData(24.5, true)]
	[InlineData(0.5, false)]
	public void Trial_nag_opens_RegForm_when_the_tlb_was_touched_over_an_hour_ago(double hoursAgo, bool nag)
	{
		// The nag on load depends on the last access time of GodIisFireWall.tlb in the install
		// folder: 24.5 hours back opens RegForm, 0.5 hours does not.
		string tlb = Path.Combine(AdminTool.Dir, "GodIisFireWall.tlb");
		File.WriteAllText(tlb, "");
		File.SetLastAccessTime(tlb, DateTime.Now.AddHours(-hoursAgo));
		try
		{
			using (new AdminTool(AdminTool.ShippedDataXml))
				Assert.Equal(nag, Application.OpenForms.Cast<Form>().Any(f => f is RegForm));
		}
		finally
		{
			File.Delete(tlb);
		}
	}

	[Fact]
	public void Exit_closes_the_window_and_ends_Main()
	{
		using (new AdminTool(AdminTool.ShippedDataXml, false))
		{
			Directory.CreateDirectory(AdminTool.Framework20);
			// Clicking exit closes the window, so Main returns and no form is left open.
			Gui.Run(() => AdminTool.Main(), f => AdminTool.Find<Button>(f, "button_退出程序").PerformClick());
			Assert.Empty(Application.OpenForms);
		}
	}

	[Fact]
	public void Disable_firewall_stops_early_on_a_wrong_install_folder()
	{
		// Setup.UninstallGodIisFireWall and the private static FilterPath are reached by
		// reflection, and each case sets FilterPath before calling.
		MethodInfo uninstall = typeof(anticc).Assembly.GetType("anticcfirewall.Setup").GetMethod("UninstallGodIisFireWall");
		FieldInfo filterPath = typeof(anticc).GetField("FilterPath", BindingFlags.NonPublic | BindingFlags.Static);
		string parent = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));
		string folder = Path.Combine(parent, "antisql");
		Directory.CreateDirectory(folder);
		try
		{
			filterPath.SetValue(null, "/");
			Assert.Equal("目录结构被改变", uninstall.Invoke(null, null));
			filterPath.SetValue(null, folder);
			Assert.Equal("缺少必要文件或本程序不在安装目录下", uninstall.Invoke(null, null));
			Directory.CreateDirectory(Path.Combine(parent, "other"));
			// The folder still lacks its files, yet this notice wins, so the check for other
			// directories in the parent runs before the missing-files check.
			Assert.Equal("父目录中包含有其他目录", uninstall.Invoke(null, null));
		}
		finally
		{
			Directory.Delete(parent, true);
		}
	}
}
