/*
 * Runs a Windows Forms settings window for an IIS filter, keeping three keyword lists for
 * query-string (GET), cookie and POST data. Main handles /INSTALL or /UNINSTALL through Setup
 * without opening the window, and otherwise opens the form only when no other process has this
 * name. On load the form asks the IIS metabase whether a filter entry named AntiSqlinjection
 * exists, which sets the static FilterPath and IsInstall, and then ReadConfigFile fills the three
 * list boxes from Data\data.xml. Saving joins the lists back into pipe-separated strings and
 * writes them to that file through the Config object that ReadConfigFile created, so loading must
 * come before saving.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.Cryptography;

namespace anticcfirewall
{
	public class anticc : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button_启用防火墙;
		private System.Windows.Forms.Button button_停用防火墙;
		private System.Windows.Forms.Button button_保存设置;
		private System.Windows.Forms.GroupBox groupBox_防御CC设置;
		private System.Windows.Forms.GroupBox groupBox_防御CC管理;
		private System.Windows.Forms.Button button_重启IIS服务;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Directory of the installed filter DLL as read from IIS, or the startup folder when no
		/// filter entry is found or when Main handles an install argument; it is internal static,
		/// so the whole assembly shares it.
		/// </summary>
		internal static string FilterPath;
		/// <summary>
		/// True once the filter entry was found on load or enabling succeeded; the enable and
		/// disable handlers return early depending on it, so a repeated click does nothing.
		/// </summary>
		internal static bool IsInstall;

		private System.Windows.Forms.Label label_防护设置_当前状态;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.GroupBox groupBox_查看日志;
		private System.Windows.Forms.Label label_日志记录_选择日期;
		private System.Windows.Forms.DateTimePicker dateTimePicker_日志记录_选择日期;
		private System.Windows.Forms.Button button_注册信息;

		/// <summary>
		/// Set in anticc_Load; ReadConfigFile and WriteConfigFile build the Data\data.xml path from
		/// it, so neither may run before Load.
		/// </summary>
		static string CurrentDirectory;

		/// <summary>
		/// Created by ReadConfigFile and reused by WriteConfigFile, whose DataSet it clears,
		/// refills and serializes.
		/// </summary>
		static Config ConfigFile;

		/// <summary>
		/// Pipe-separated keyword strings, one per request part; "exec|select" becomes two list
		/// items, and WriteConfigFile rebuilds each string from its list box before saving.
		/// </summary>
		static string SQLInjectionGetKeyword;
		static string SQLInjectionCookieKeyword;
		static string SQLInjectionPostKeyword;

		/// <summary>
		/// Log folder under the startup path; each log button recomputes it before use.
		/// </summary>
		static string ReportPath;

		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.ListBox listBox_过滤对象POST;
		private System.Windows.Forms.TextBox textBox_过滤对象POST;
		private System.Windows.Forms.Button button_过滤对象POST_清空;
		private System.Windows.Forms.Button button_过滤对象POST_删除;
		private System.Windows.Forms.Button button_过滤对象POST_添加;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.ListBox listBox_过滤对象COOKIE;
		private System.Windows.Forms.TextBox textBox_过滤对象COOKIE;
		private System.Windows.Forms.Button button_过滤对象COOKIE_清空;
		private System.Windows.Forms.Button button_过滤对象COOKIE_删除;
		private System.Windows.Forms.Button button_过滤对象COOKIE_添加;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.ListBox listBox_过滤对象GET;
		private System.Windows.Forms.TextBox textBox_过滤对象GET;
		private System.Windows.Forms.Button button_过滤对象GET_默认;
		private System.Windows.Forms.Button button_过滤对象GET_清空;
		private System.Windows.Forms.Button button_过滤对象GET_删除;
		private System.Windows.Forms.Button button_过滤对象GET_添加;
		private System.Windows.Forms.Button button_日志记录_查看防注入日志;
		private System.Windows.Forms.Button button_日志记录_清空防注入日志;
		private System.Windows.Forms.Button button_日志记录_打开防注入日志目录;
		private System.Windows.Forms.Label label_日志记录_清空状态;
		private System.Windows.Forms.Button button_退出程序;

		public anticc()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is disposed only on an explicit Dispose, not when finalizing.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(anticc));
			this.button_启用防火墙 = new System.Windows.Forms.Button();
			this.button_停用防火墙 = new System.Windows.Forms.Button();
			this.button_保存设置 = new System.Windows.Forms.Button();
			this.groupBox_防御CC设置 = new System.Windows.Forms.GroupBox();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.listBox_过滤对象POST = new System.Windows.Forms.ListBox();
			this.textBox_过滤对象POST = new System.Windows.Forms.TextBox();
			this.button_过滤对象POST_清空 = new System.Windows.Forms.Button();
			this.button_过滤对象POST_删除 = new System.Windows.Forms.Button();
			this.button_过滤对象POST_添加 = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.listBox_过滤对象COOKIE = new System.Windows.Forms.ListBox();
			this.textBox_过滤对象COOKIE = new System.Windows.Forms.TextBox();
			this.button_过滤对象COOKIE_清空 = new System.Windows.Forms.Button();
			this.button_过滤对象COOKIE_删除 = new System.Windows.Forms.Button();
			this.button_过滤对象COOKIE_添加 = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.listBox_过滤对象GET = new System.Windows.Forms.ListBox();
			this.textBox_过滤对象GET = new System.Windows.Forms.TextBox();
			this.button_过滤对象GET_默认 = new System.Windows.Forms.Button();
			this.button_过滤对象GET_清空 = new System.Windows.Forms.Button();
			this.button_过滤对象GET_删除 = new System.Windows.Forms.Button();
			this.button_过滤对象GET_添加 = new System.Windows.Forms.Button();
			this.groupBox_防御CC管理 = new System.Windows.Forms.GroupBox();
			this.button_注册信息 = new System.Windows.Forms.Button();
			this.label_防护设置_当前状态 = new System.Windows.Forms.Label();
			this.label27 = new System.Windows.Forms.Label();
			this.button_重启IIS服务 = new System.Windows.Forms.Button();
			this.groupBox_查看日志 = new System.Windows.Forms.GroupBox();
			this.label_日志记录_清空状态 = new System.Windows.Forms.Label();
			this.button_日志记录_查看防注入日志 = new System.Windows.Forms.Button();
			this.button_日志记录_清空防注入日志 = new System.Windows.Forms.Button();
			this.button_日志记录_打开防注入日志目录 = new System.Windows.Forms.Button();
			this.label_日志记录_选择日期 = new System.Windows.Forms.Label();
			this.dateTimePicker_日志记录_选择日期 = new System.Windows.Forms.DateTimePicker();
			this.button_退出程序 = new System.Windows.Forms.Button();
			this.groupBox_防御CC设置.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox_防御CC管理.SuspendLayout();
			this.groupBox_查看日志.SuspendLayout();
			this.SuspendLayout();
			// 
			// button_启用防火墙
			// 
			this.button_启用防火墙.Location = new System.Drawing.Point(25, 76);
			this.button_启用防火墙.Name = "button_启用防火墙";
			this.button_启用防火墙.Size = new System.Drawing.Size(93, 23);
			this.button_启用防火墙.TabIndex = 56;
			this.button_启用防火墙.Text = "启用防火墙";
			this.button_启用防火墙.UseVisualStyleBackColor = true;
			this.button_启用防火墙.Click += new System.EventHandler(this.button_启用防火墙_Click);
			// 
			// button_停用防火墙
			// 
			this.button_停用防火墙.Location = new System.Drawing.Point(25, 107);
			this.button_停用防火墙.Name = "button_停用防火墙";
			this.button_停用防火墙.Size = new System.Drawing.Size(93, 23);
			this.button_停用防火墙.TabIndex = 57;
			this.button_停用防火墙.Text = "停用防火墙";
			this.button_停用防火墙.UseVisualStyleBackColor = true;
			this.button_停用防火墙.Click += new System.EventHandler(this.button_停用防火墙_Click);
			// 
			// button_保存设置
			// 
			this.button_保存设置.Location = new System.Drawing.Point(25, 148);
			this.button_保存设置.Name = "button_保存设置";
			this.button_保存设置.Size = new System.Drawing.Size(93, 23);
			this.button_保存设置.TabIndex = 58;
			this.button_保存设置.Text = "保存设置";
			this.button_保存设置.UseVisualStyleBackColor = true;
			this.button_保存设置.Click += new System.EventHandler(this.button_保存设置_Click);
			// 
			// groupBox_防御CC设置
			// 
			this.groupBox_防御CC设置.Controls.Add(this.groupBox7);
			this.groupBox_防御CC设置.Controls.Add(this.groupBox6);
			this.groupBox_防御CC设置.Controls.Add(this.groupBox5);
			this.groupBox_防御CC设置.Location = new System.Drawing.Point(12, 12);
			this.groupBox_防御CC设置.Name = "groupBox_防御CC设置";
			this.groupBox_防御CC设置.Size = new System.Drawing.Size(531, 306);
			this.groupBox_防御CC设置.TabIndex = 59;
			this.groupBox_防御CC设置.TabStop = false;
			this.groupBox_防御CC设置.Text = "防注入设置";
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.Add(this.listBox_过滤对象POST);
			this.groupBox7.Controls.Add(this.textBox_过滤对象POST);
			this.groupBox7.Controls.Add(this.button_过滤对象POST_清空);
			this.groupBox7.Controls.Add(this.button_过滤对象POST_删除);
			this.groupBox7.Controls.Add(this.button_过滤对象POST_添加);
			this.groupBox7.Location = new System.Drawing.Point(356, 25);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(156, 262);
			this.groupBox7.TabIndex = 5;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "过滤POST对象";
			// 
			// listBox_过滤对象POST
			// 
			this.listBox_过滤对象POST.FormattingEnabled = true;
			this.listBox_过滤对象POST.ItemHeight = 12;
			this.listBox_过滤对象POST.Location = new System.Drawing.Point(6, 45);
			this.listBox_过滤对象POST.Name = "listBox_过滤对象POST";
			this.listBox_过滤对象POST.Size = new System.Drawing.Size(89, 196);
			this.listBox_过滤对象POST.TabIndex = 34;
			this.listBox_过滤对象POST.SelectedIndexChanged += new System.EventHandler(this.listBox_过滤对象POST_SelectedIndexChanged);
			// 
			// textBox_过滤对象POST
			// 
			this.textBox_过滤对象POST.Location = new System.Drawing.Point(6, 18);
			this.textBox_过滤对象POST.Name = "textBox_过滤对象POST";
			this.textBox_过滤对象POST.Size = new System.Drawing.Size(89, 21);
			this.textBox_过滤对象POST.TabIndex = 32;
			// 
			// button_过滤对象POST_清空
			// 
			this.button_过滤对象POST_清空.Location = new System.Drawing.Point(99, 76);
			this.button_过滤对象POST_清空.Name = "button_过滤对象POST_清空";
			this.button_过滤对象POST_清空.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象POST_清空.TabIndex = 30;
			this.button_过滤对象POST_清空.Text = "清空";
			this.button_过滤对象POST_清空.UseVisualStyleBackColor = true;
			this.button_过滤对象POST_清空.Click += new System.EventHandler(this.button_过滤对象POST_清空_Click);
			// 
			// button_过滤对象POST_删除
			// 
			this.button_过滤对象POST_删除.Location = new System.Drawing.Point(99, 47);
			this.button_过滤对象POST_删除.Name = "button_过滤对象POST_删除";
			this.button_过滤对象POST_删除.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象POST_删除.TabIndex = 29;
			this.button_过滤对象POST_删除.Text = "删除";
			this.button_过滤对象POST_删除.UseVisualStyleBackColor = true;
			this.button_过滤对象POST_删除.Click += new System.EventHandler(this.button_过滤对象POST_删除_Click);
			// 
			// button_过滤对象POST_添加
			// 
			this.button_过滤对象POST_添加.Location = new System.Drawing.Point(99, 18);
			this.button_过滤对象POST_添加.Name = "button_过滤对象POST_添加";
			this.button_过滤对象POST_添加.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象POST_添加.TabIndex = 28;
			this.button_过滤对象POST_添加.Text = "添加";
			this.button_过滤对象POST_添加.UseVisualStyleBackColor = true;
			this.button_过滤对象POST_添加.Click += new System.EventHandler(this.button_过滤对象POST_添加_Click);
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.listBox_过滤对象COOKIE);
			this.groupBox6.Controls.Add(this.textBox_过滤对象COOKIE);
			this.groupBox6.Controls.Add(this.button_过滤对象COOKIE_清空);
			this.groupBox6.Controls.Add(this.button_过滤对象COOKIE_删除);
			this.groupBox6.Controls.Add(this.button_过滤对象COOKIE_添加);
			this.groupBox6.Location = new System.Drawing.Point(188, 25);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(156, 262);
			this.groupBox6.TabIndex = 4;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "过滤COOKIE对象";
			// 
			// listBox_过滤对象COOKIE
			// 
			this.listBox_过滤对象COOKIE.FormattingEnabled = true;
			this.listBox_过滤对象COOKIE.ItemHeight = 12;
			this.listBox_过滤对象COOKIE.Location = new System.Drawing.Point(6, 48);
			this.listBox_过滤对象COOKIE.Name = "listBox_过滤对象COOKIE";
			this.listBox_过滤对象COOKIE.Size = new System.Drawing.Size(89, 196);
			this.listBox_过滤对象COOKIE.TabIndex = 34;
			this.listBox_过滤对象COOKIE.SelectedIndexChanged += new System.EventHandler(this.listBox_过滤对象COOKIE_SelectedIndexChanged);
			// 
			// textBox_过滤对象COOKIE
			// 
			this.textBox_过滤对象COOKIE.Location = new System.Drawing.Point(7, 18);
			this.textBox_过滤对象COOKIE.Name = "textBox_过滤对象COOKIE";
			this.textBox_过滤对象COOKIE.Size = new System.Drawing.Size(89, 21);
			this.textBox_过滤对象COOKIE.TabIndex = 32;
			// 
			// button_过滤对象COOKIE_清空
			// 
			this.button_过滤对象COOKIE_清空.Location = new System.Drawing.Point(104, 74);
			this.button_过滤对象COOKIE_清空.Name = "button_过滤对象COOKIE_清空";
			this.button_过滤对象COOKIE_清空.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象COOKIE_清空.TabIndex = 30;
			this.button_过滤对象COOKIE_清空.Text = "清空";
			this.button_过滤对象COOKIE_清空.UseVisualStyleBackColor = true;
			this.button_过滤对象COOKIE_清空.Click += new System.EventHandler(this.button_过滤对象COOKIE_清空_Click);
			// 
			// button_过滤对象COOKIE_删除
			// 
			this.button_过滤对象COOKIE_删除.Location = new System.Drawing.Point(104, 45);
			this.button_过滤对象COOKIE_删除.Name = "button_过滤对象COOKIE_删除";
			this.button_过滤对象COOKIE_删除.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象COOKIE_删除.TabIndex = 29;
			this.button_过滤对象COOKIE_删除.Text = "删除";
			this.button_过滤对象COOKIE_删除.UseVisualStyleBackColor = true;
			this.button_过滤对象COOKIE_删除.Click += new System.EventHandler(this.button_过滤对象COOKIE_删除_Click);
			// 
			// button_过滤对象COOKIE_添加
			// 
			this.button_过滤对象COOKIE_添加.Location = new System.Drawing.Point(104, 16);
			this.button_过滤对象COOKIE_添加.Name = "button_过滤对象COOKIE_添加";
			this.button_过滤对象COOKIE_添加.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象COOKIE_添加.TabIndex = 28;
			this.button_过滤对象COOKIE_添加.Text = "添加";
			this.button_过滤对象COOKIE_添加.UseVisualStyleBackColor = true;
			this.button_过滤对象COOKIE_添加.Click += new System.EventHandler(this.button_过滤对象COOKIE_添加_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.listBox_过滤对象GET);
			this.groupBox5.Controls.Add(this.textBox_过滤对象GET);
			this.groupBox5.Controls.Add(this.button_过滤对象GET_默认);
			this.groupBox5.Controls.Add(this.button_过滤对象GET_清空);
			this.groupBox5.Controls.Add(this.button_过滤对象GET_删除);
			this.groupBox5.Controls.Add(this.button_过滤对象GET_添加);
			this.groupBox5.Location = new System.Drawing.Point(17, 25);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(156, 262);
			this.groupBox5.TabIndex = 3;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "过滤GET对象";
			// 
			// listBox_过滤对象GET
			// 
			this.listBox_过滤对象GET.FormattingEnabled = true;
			this.listBox_过滤对象GET.ItemHeight = 12;
			this.listBox_过滤对象GET.Location = new System.Drawing.Point(11, 49);
			this.listBox_过滤对象GET.Name = "listBox_过滤对象GET";
			this.listBox_过滤对象GET.Size = new System.Drawing.Size(89, 196);
			this.listBox_过滤对象GET.TabIndex = 33;
			this.listBox_过滤对象GET.SelectedIndexChanged += new System.EventHandler(this.listBox_过滤对象GET_SelectedIndexChanged);
			// 
			// textBox_过滤对象GET
			// 
			this.textBox_过滤对象GET.Location = new System.Drawing.Point(11, 22);
			this.textBox_过滤对象GET.Name = "textBox_过滤对象GET";
			this.textBox_过滤对象GET.Size = new System.Drawing.Size(89, 21);
			this.textBox_过滤对象GET.TabIndex = 31;
			// 
			// button_过滤对象GET_默认
			// 
			this.button_过滤对象GET_默认.Location = new System.Drawing.Point(105, 108);
			this.button_过滤对象GET_默认.Name = "button_过滤对象GET_默认";
			this.button_过滤对象GET_默认.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象GET_默认.TabIndex = 31;
			this.button_过滤对象GET_默认.Text = "默认";
			this.button_过滤对象GET_默认.UseVisualStyleBackColor = true;
			this.button_过滤对象GET_默认.Click += new System.EventHandler(this.button_过滤对象GET_默认_Click);
			// 
			// button_过滤对象GET_清空
			// 
			this.button_过滤对象GET_清空.Location = new System.Drawing.Point(105, 80);
			this.button_过滤对象GET_清空.Name = "button_过滤对象GET_清空";
			this.button_过滤对象GET_清空.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象GET_清空.TabIndex = 30;
			this.button_过滤对象GET_清空.Text = "清空";
			this.button_过滤对象GET_清空.UseVisualStyleBackColor = true;
			this.button_过滤对象GET_清空.Click += new System.EventHandler(this.button_过滤对象GET_清空_Click);
			// 
			// button_过滤对象GET_删除
			// 
			this.button_过滤对象GET_删除.Location = new System.Drawing.Point(105, 51);
			this.button_过滤对象GET_删除.Name = "button_过滤对象GET_删除";
			this.button_过滤对象GET_删除.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象GET_删除.TabIndex = 29;
			this.button_过滤对象GET_删除.Text = "删除";
			this.button_过滤对象GET_删除.UseVisualStyleBackColor = true;
			this.button_过滤对象GET_删除.Click += new System.EventHandler(this.button_过滤对象GET_删除_Click);
			// 
			// button_过滤对象GET_添加
			// 
			this.button_过滤对象GET_添加.Location = new System.Drawing.Point(105, 20);
			this.button_过滤对象GET_添加.Name = "button_过滤对象GET_添加";
			this.button_过滤对象GET_添加.Size = new System.Drawing.Size(45, 23);
			this.button_过滤对象GET_添加.TabIndex = 28;
			this.button_过滤对象GET_添加.Text = "添加";
			this.button_过滤对象GET_添加.UseVisualStyleBackColor = true;
			this.button_过滤对象GET_添加.Click += new System.EventHandler(this.button_过滤对象GET_添加_Click);
			// 
			// groupBox_防御CC管理
			// 
			this.groupBox_防御CC管理.Controls.Add(this.button_退出程序);
			this.groupBox_防御CC管理.Controls.Add(this.button_注册信息);
			this.groupBox_防御CC管理.Controls.Add(this.label_防护设置_当前状态);
			this.groupBox_防御CC管理.Controls.Add(this.label27);
			this.groupBox_防御CC管理.Controls.Add(this.button_重启IIS服务);
			this.groupBox_防御CC管理.Controls.Add(this.button_启用防火墙);
			this.groupBox_防御CC管理.Controls.Add(this.button_停用防火墙);
			this.groupBox_防御CC管理.Controls.Add(this.button_保存设置);
			this.groupBox_防御CC管理.Location = new System.Drawing.Point(549, 12);
			this.groupBox_防御CC管理.Name = "groupBox_防御CC管理";
			this.groupBox_防御CC管理.Size = new System.Drawing.Size(144, 306);
			this.groupBox_防御CC管理.TabIndex = 60;
			this.groupBox_防御CC管理.TabStop = false;
			this.groupBox_防御CC管理.Text = "系统管理";
			// 
			// button_注册信息
			// 
			this.button_注册信息.Location = new System.Drawing.Point(25, 264);
			this.button_注册信息.Name = "button_注册信息";
			this.button_注册信息.Size = new System.Drawing.Size(93, 23);
			this.button_注册信息.TabIndex = 62;
			this.button_注册信息.Text = "注册信息";
			this.button_注册信息.UseVisualStyleBackColor = true;
			this.button_注册信息.Click += new System.EventHandler(this.button_注册信息_Click);
			// 
			// label_防护设置_当前状态
			// 
			this.label_防护设置_当前状态.AutoSize = true;
			this.label_防护设置_当前状态.Location = new System.Drawing.Point(23, 45);
			this.label_防护设置_当前状态.Name = "label_防护设置_当前状态";
			this.label_防护设置_当前状态.Size = new System.Drawing.Size(47, 12);
			this.label_防护设置_当前状态.TabIndex = 60;
			this.label_防护设置_当前状态.Text = "label28";
			// 
			// label27
			// 
			this.label27.AutoSize = true;
			this.label27.Location = new System.Drawing.Point(6, 25);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(59, 12);
			this.label27.TabIndex = 61;
			this.label27.Text = "当前状态:";
			// 
			// button_重启IIS服务
			// 
			this.button_重启IIS服务.Location = new System.Drawing.Point(25, 177);
			this.button_重启IIS服务.Name = "button_重启IIS服务";
			this.button_重启IIS服务.Size = new System.Drawing.Size(93, 23);
			this.button_重启IIS服务.TabIndex = 59;
			this.button_重启IIS服务.Text = "重启IIS服务";
			this.button_重启IIS服务.UseVisualStyleBackColor = true;
			this.button_重启IIS服务.Click += new System.EventHandler(this.button_重启IIS服务_Click);
			// 
			// groupBox_查看日志
			// 
			this.groupBox_查看日志.Controls.Add(this.label_日志记录_清空状态);
			this.groupBox_查看日志.Controls.Add(this.button_日志记录_查看防注入日志);
			this.groupBox_查看日志.Controls.Add(this.button_日志记录_清空防注入日志);
			this.groupBox_查看日志.Controls.Add(this.button_日志记录_打开防注入日志目录);
			this.groupBox_查看日志.Controls.Add(this.label_日志记录_选择日期);
			this.groupBox_查看日志.Controls.Add(this.dateTimePicker_日志记录_选择日期);
			this.groupBox_查看日志.Location = new System.Drawing.Point(12, 324);
			this.groupBox_查看日志.Name = "groupBox_查看日志";
			this.groupBox_查看日志.Size = new System.Drawing.Size(681, 54);
			this.groupBox_查看日志.TabIndex = 61;
			this.groupBox_查看日志.TabStop = false;
			this.groupBox_查看日志.Text = "查看日志";
			// 
			// label_日志记录_清空状态
			// 
			this.label_日志记录_清空状态.AutoSize = true;
			this.label_日志记录_清空状态.Location = new System.Drawing.Point(575, 22);
			this.label_日志记录_清空状态.Name = "label_日志记录_清空状态";
			this.label_日志记录_清空状态.Size = new System.Drawing.Size(0, 12);
			this.label_日志记录_清空状态.TabIndex = 48;
			// 
			// button_日志记录_查看防注入日志
			// 
			this.button_日志记录_查看防注入日志.Location = new System.Drawing.Point(209, 18);
			this.button_日志记录_查看防注入日志.Name = "button_日志记录_查看防注入日志";
			this.button_日志记录_查看防注入日志.Size = new System.Drawing.Size(105, 23);
			this.button_日志记录_查看防注入日志.TabIndex = 45;
			this.button_日志记录_查看防注入日志.Text = "查看防注入日志";
			this.button_日志记录_查看防注入日志.UseVisualStyleBackColor = true;
			this.button_日志记录_查看防注入日志.Click += new System.EventHandler(this.button_日志记录_查看防注入日志_Click);
			// 
			// button_日志记录_清空防注入日志
			// 
			this.button_日志记录_清空防注入日志.Location = new System.Drawing.Point(326, 18);
			this.button_日志记录_清空防注入日志.Name = "button_日志记录_清空防注入日志";
			this.button_日志记录_清空防注入日志.Size = new System.Drawing.Size(105, 23);
			this.button_日志记录_清空防注入日志.TabIndex = 46;
			this.button_日志记录_清空防注入日志.Text = "清空防注入日志";
			this.button_日志记录_清空防注入日志.UseVisualStyleBackColor = true;
			this.button_日志记录_清空防注入日志.Click += new System.EventHandler(this.button_日志记录_清空防注入日志_Click);
			// 
			// button_日志记录_打开防注入日志目录
			// 
			this.button_日志记录_打开防注入日志目录.Location = new System.Drawing.Point(443, 18);
			this.button_日志记录_打开防注入日志目录.Name = "button_日志记录_打开防注入日志目录";
			this.button_日志记录_打开防注入日志目录.Size = new System.Drawing.Size(126, 23);
			this.button_日志记录_打开防注入日志目录.TabIndex = 47;
			this.button_日志记录_打开防注入日志目录.Text = "打开防注入日志目录";
			this.button_日志记录_打开防注入日志目录.UseVisualStyleBackColor = true;
			this.button_日志记录_打开防注入日志目录.Click += new System.EventHandler(this.button_日志记录_打开防注入日志目录_Click);
			// 
			// label_日志记录_选择日期
			// 
			this.label_日志记录_选择日期.AutoSize = true;
			this.label_日志记录_选择日期.Location = new System.Drawing.Point(39, 18);
			this.label_日志记录_选择日期.Name = "label_日志记录_选择日期";
			this.label_日志记录_选择日期.Size = new System.Drawing.Size(53, 12);
			this.label_日志记录_选择日期.TabIndex = 34;
			this.label_日志记录_选择日期.Text = "选择日期";
			// 
			// dateTimePicker_日志记录_选择日期
			// 
			this.dateTimePicker_日志记录_选择日期.Location = new System.Drawing.Point(98, 18);
			this.dateTimePicker_日志记录_选择日期.Name = "dateTimePicker_日志记录_选择日期";
			this.dateTimePicker_日志记录_选择日期.Size = new System.Drawing.Size(105, 21);
			this.dateTimePicker_日志记录_选择日期.TabIndex = 35;
			// 
			// button_退出程序
			// 
			this.button_退出程序.Location = new System.Drawing.Point(25, 235);
			this.button_退出程序.Name = "button_退出程序";
			this.button_退出程序.Size = new System.Drawing.Size(93, 23);
			this.button_退出程序.TabIndex = 63;
			this.button_退出程序.Text = "退出程序";
			this.button_退出程序.UseVisualStyleBackColor = true;
			this.button_退出程序.Click += new System.EventHandler(this.button_退出程序_Click);
			// 
			// anticc
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(705, 388);
			this.Controls.Add(this.groupBox_查看日志);
			this.Controls.Add(this.groupBox_防御CC管理);
			this.Controls.Add(this.groupBox_防御CC设置);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "anticc";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "固盾网站防SQL注入专版  技术支持QQ12345678　http://support.example ";
			this.Load += new System.EventHandler(this.anticc_Load);
			this.groupBox_防御CC设置.ResumeLayout(false);
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox_防御CC管理.ResumeLayout(false);
			this.groupBox_防御CC管理.PerformLayout();
			this.groupBox_查看日志.ResumeLayout(false);
			this.groupBox_查看日志.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// Stays true unless an install or uninstall argument was handled, so those runs do
			// their work and then skip Application.Run.
			bool IsRun=true;
			if(args.Length!=0)
			{
				// Upper-casing makes the switch case-insensitive, so "/install" matches
				// "/INSTALL"; any other argument leaves IsRun true.
				string Action=args[0].ToUpper() ;
				switch (Action) 
				{
					case "/INSTALL":
						IsRun=false;
						FilterPath = System.Windows.Forms.Application.StartupPath ;
						// An empty result means success; any other text is the error shown to the
						// user.
						Action=Setup.InstallGodIisFireWall();
						if(Action!="") MessageBox.Show("安装过程中发生意外，请手动启用防火墙。\r\n\r\n错误信息为 '"+Action+"'","安装失败",MessageBoxButtons.OK,MessageBoxIcon.Error );
						break;
					case "/UNINSTALL":
						IsRun=false;
						FilterPath = System.Windows.Forms.Application.StartupPath ;
						Action=Setup.UninstallGodIisFireWall();
						if(Action!="") MessageBox.Show("卸载过程中发生意外，请手动停止防火墙。\r\n\r\n错误信息为 '"+Action+"'", "卸载失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
				}

			}

			// Exactly one process with this name means only the current one is running; any count
			// above one shows the already-running notice instead.
			Process currentProc = Process.GetCurrentProcess();
			Process[] procByName = Process.GetProcessesByName(currentProc.ProcessName);
			if (procByName.Length == 1)
			{
				// A version other than 5.2 only triggers an information box; execution continues.
				if(System.Environment.OSVersion.Version.Major !=5 || System.Environment.OSVersion.Version.Minor !=2)
					MessageBox.Show("程序只在Windows 2003中测试通过！\r\n如有异常请联系技术QQ 12345678", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);

				// If this framework folder is missing, Main returns here and the window never
				// opens.
				if (!System.IO.Directory.Exists("C:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727"))
				{
					MessageBox.Show("程序只在Windows 2003+.Net 2.0中测试通过！\r\n如有异常请联系技术QQ 12345678", "提示", MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}
				if(IsRun==true) Application.Run(new anticc());

			}
			else
			{
				MessageBox.Show ("程序已经运行！","提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		private void anticc_Load(object sender, System.EventArgs e)
		{
			CurrentDirectory=System.Windows.Forms.Application.StartupPath ;

			// The registration form is shown only when this .tlb file exists, its last access time
			// is more than one hour old (90 minutes gives TotalHours 1.5 > 1), and RegForm.IsReg
			// is false.
			if(System.IO.File.Exists(CurrentDirectory+"\\"+"GodIisFireWall.tlb"))
			{
				System.DateTime FileLastWriteTime=System.IO.File.GetLastAccessTime(CurrentDirectory+"\\"+"GodIisFireWall.tlb");
				System.DateTime NowTime=System.DateTime.Now;
				if(((TimeSpan)(NowTime-FileLastWriteTime)).TotalHours >1 &&  !RegForm.IsReg )
				{
					this.TopMost=false;
					RegForm f = new RegForm();
					f.TopMost=true;
					f.Show();
				}
			}

			//判断是否安装过滤器
			DirectoryEntry W3SVC=null;
			// Children.Find throws when no such filter entry exists; the catch treats any failure
			// as not installed.
			try
			{
				W3SVC = new DirectoryEntry("IIS://localhost/W3SVC/Filters");
				DirectoryEntry child = W3SVC.Children.Find("AntiSqlinjection", "IIsFilter");
				// The FilterPath property holds the DLL file path; only its containing directory
				// is kept.
				FilterPath=new System.IO.FileInfo(child.Properties["FilterPath"].Value.ToString() ).Directory .FullName ;
				IsInstall=true;
				child.Close();
				W3SVC.Close();
			}
			catch
			{
				// Closes the root entry if it was opened before the failure.
				if(W3SVC!=null) W3SVC.Close();
				FilterPath=System.Windows.Forms.Application.StartupPath ;
				IsInstall =false;
			}

			if(IsInstall)
			{					
				label_防护设置_当前状态.ForeColor=Color.Green;
				label_防护设置_当前状态.Text="防火墙已启用";
			}
			else 
			{
				label_防护设置_当前状态.ForeColor=Color.Red;
				label_防护设置_当前状态.Text="防火墙未启用";
			}
					
			// Runs last, after CurrentDirectory has been set.
			ReadConfigFile();

		}


		/// <summary>
		/// Empty input is ignored. Duplicates are rejected by string equality, which is
		/// case-sensitive, so "Select" and "select" can both be added. The new item is selected,
		/// which fires SelectedIndexChanged and enables the delete button.
		/// </summary>
		private void button_过滤对象GET_添加_Click(object sender, System.EventArgs e)
		{
			if(textBox_过滤对象GET.Text == null || textBox_过滤对象GET.Text =="")
				return;
			if(listBox_过滤对象GET.Items.Contains(textBox_过滤对象GET.Text ))
			{
				MessageBox.Show ("该值已存在！","错误",MessageBoxButtons.OK,MessageBoxIcon.Warning );
				return;
			}
			listBox_过滤对象GET.SelectedIndex =listBox_过滤对象GET.Items.Add(textBox_过滤对象GET.Text);
			textBox_过滤对象GET.Text="";
		}

		/// <summary>
		/// SelectedIndex is -1 when nothing is selected, so the click does nothing.
		/// </summary>
		private void button_过滤对象GET_删除_Click(object sender, System.EventArgs e)
		{
			if(listBox_过滤对象GET.SelectedIndex !=-1)
				listBox_过滤对象GET.Items.RemoveAt(listBox_过滤对象GET.SelectedIndex);
		}

		private void button_过滤对象GET_清空_Click(object sender, System.EventArgs e)
		{
			listBox_过滤对象GET.Items.Clear();
		}

		/// <summary>
		/// Replaces the whole GET list with the built-in keywords, skipping empty pieces and
		/// duplicates; the field it overwrites is rebuilt from the list box on save anyway.
		/// </summary>
		private void button_过滤对象GET_默认_Click(object sender, System.EventArgs e)
		{

			SQLInjectionGetKeyword="?|;|and|(|)|exec|insert|select|delete|update|count|*|%|chr|mid|master|truncate|char|declare";
			string[] StringList;
			StringList=SQLInjectionGetKeyword.Split('|');
			listBox_过滤对象GET.Items.Clear();
			for(int i=0;i<StringList.Length ;i++)
			{
				if(StringList[i] !="" && !listBox_过滤对象GET.Items.Contains(StringList[i]))
					listBox_过滤对象GET.Items.Add(StringList[i]);
			}
		}

		/// <summary>
		/// Same add rules as the GET list: empty text ignored, exact duplicates rejected, the new
		/// item selected.
		/// </summary>
		private void button_过滤对象COOKIE_添加_Click(object sender, System.EventArgs e)
		{
			if(textBox_过滤对象COOKIE.Text == null || textBox_过滤对象COOKIE.Text =="")
				return;
			if(listBox_过滤对象COOKIE.Items.Contains(textBox_过滤对象COOKIE.Text ))
			{
				MessageBox.Show ("该值已存在！","错误",MessageBoxButtons.OK,MessageBoxIcon.Warning );
				return;
			}
			listBox_过滤对象COOKIE.SelectedIndex =listBox_过滤对象COOKIE.Items.Add(textBox_过滤对象COOKIE.Text);
			textBox_过滤对象COOKIE.Text="";
		}

		private void button_过滤对象COOKIE_删除_Click(object sender, System.EventArgs e)
		{
			if(listBox_过滤对象COOKIE.SelectedIndex !=-1)
				listBox_过滤对象COOKIE.Items.RemoveAt(listBox_过滤对象COOKIE.SelectedIndex);
		}

		private void button_过滤对象COOKIE_清空_Click(object sender, System.EventArgs e)
		{
			listBox_过滤对象COOKIE.Items.Clear();
		}

		/// <summary>
		/// Same add rules as the GET list.
		/// </summary>
		private void button_过滤对象POST_添加_Click(object sender, System.EventArgs e)
		{
			if(textBox_过滤对象POST.Text == null || textBox_过滤对象POST.Text =="")
				return;
			if(listBox_过滤对象POST.Items.Contains(textBox_过滤对象POST.Text ))
			{
				MessageBox.Show ("该值已存在！","错误",MessageBoxButtons.OK,MessageBoxIcon.Warning );
				return;
			}
			listBox_过滤对象POST.SelectedIndex =listBox_过滤对象POST.Items.Add(textBox_过滤对象POST.Text);
			textBox_过滤对象POST.Text="";
		}

		private void button_过滤对象POST_删除_Click(object sender, System.EventArgs e)
		{
			if(listBox_过滤对象POST.SelectedIndex !=-1)
				listBox_过滤对象POST.Items.RemoveAt(listBox_过滤对象POST.SelectedIndex);
		}

		private void button_过滤对象POST_清空_Click(object sender, System.EventArgs e)
		{
			listBox_过滤对象POST.Items.Clear();
		}


		/// <summary>
		/// Keeps the delete button enabled only while an item is selected.
		/// </summary>
		private void listBox_过滤对象GET_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listBox_过滤对象GET.SelectedIndex==-1)
			{
				button_过滤对象GET_删除.Enabled =false;
				return;
			}
			button_过滤对象GET_删除.Enabled =true;
		}

		/// <summary>
		/// Same enable rule as the GET list.
		/// </summary>
		private void listBox_过滤对象COOKIE_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listBox_过滤对象COOKIE.SelectedIndex==-1)
			{
				button_过滤对象COOKIE_删除.Enabled =false;
				return;
			}
			button_过滤对象COOKIE_删除.Enabled =true;
		}

		/// <summary>
		/// Same enable rule as the GET list.
		/// </summary>
		private void listBox_过滤对象POST_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listBox_过滤对象POST.SelectedIndex==-1)
			{
				button_过滤对象POST_删除.Enabled =false;
				return;
			}
			button_过滤对象POST_删除.Enabled =true;
		}

		/// <summary>
		/// The log file name is the picked date as eight digits (year, month, day) plus ".xml".
		/// Process.Start opens it with its associated program, and any failure there only shows a
		/// hint.
		/// </summary>
		private void button_日志记录_查看防注入日志_Click(object sender, System.EventArgs e)
		{
			this.TopMost=false;
			ReportPath=System.Windows.Forms.Application.StartupPath + "\\"+ "Data"+ "\\" + "LogFiles"+ "\\" + "AntiSqlInLog"+ "\\";
			string FilePath = ReportPath +  dateTimePicker_日志记录_选择日期.Value.ToString("yyyyMMdd");
			FilePath = FilePath + ".xml";
			if(!System.IO.File.Exists(FilePath))
			{
				MessageBox.Show("选择日期没有日志文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			try
			{Process.Start(FilePath);}
			catch
			{MessageBox.Show("请检查浏览器是否正常！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);}

		}

		/// <summary>
		/// Opens the log folder in the shell when it exists.
		/// </summary>
		private void button_日志记录_打开防注入日志目录_Click(object sender, System.EventArgs e)
		{
			this.TopMost=false;
			ReportPath=System.Windows.Forms.Application.StartupPath + "\\"+ "Data" + "\\" + "LogFiles"+ "\\" + "AntiSqlInLog"+ "\\";
			if(!System.IO.Directory.Exists(ReportPath))
			{
				MessageBox.Show("日志目录不存在,防火墙未启用日志纪录！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			Process.Start(ReportPath);
		}

		/// <summary>
		/// Deletes only *.xml files directly inside the log folder; subfolders and other files
		/// stay.
		/// </summary>
		private void button_日志记录_清空防注入日志_Click(object sender, System.EventArgs e)
		{
			ReportPath=System.Windows.Forms.Application.StartupPath + "\\"+ "Data" + "\\" + "LogFiles"+ "\\" + "AntiSqlInLog"+ "\\";
			if(!System.IO.Directory.Exists(ReportPath))
			{MessageBox.Show("日志目录不存在！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);return ;}

			string[] FileList = System.IO.Directory.GetFiles(ReportPath, "*.xml");
			for(int i=0;i<FileList.Length;i++)
			{if (System.IO.File.Exists(FileList[i])) System.IO.File.Delete(FileList[i]);}
			label_日志记录_清空状态.Text="已清空防注入日志！";
			label_日志记录_清空状态.ForeColor =Color.Green; 
		}

		/// <summary>
		/// A Setup result of an empty string means success and updates the status; any other text
		/// is shown as the error and IsInstall is left unchanged.
		/// </summary>
		private void button_启用防火墙_Click(object sender, System.EventArgs e)
		{
			if(IsInstall)return;
			string LastAction=Setup.InstallGodIisFireWall();
			if(LastAction=="" )
			{
				IsInstall =true;
				label_防护设置_当前状态.Visible=true;				
				label_防护设置_当前状态.Text="防火墙已启用";
				label_防护设置_当前状态.ForeColor =Color.Green;
			}
			else MessageBox.Show(LastAction,"失败！",MessageBoxButtons.OK,MessageBoxIcon.Error);	
		}

		/// <summary>
		/// Mirrors enabling: an empty string means success, and any other text is shown as the
		/// error while IsInstall stays true.
		/// </summary>
		private void button_停用防火墙_Click(object sender, System.EventArgs e)
		{
			if(!IsInstall)return;
			string LastAction=Setup.UninstallGodIisFireWall();
			if(LastAction=="" )
			{
				IsInstall =false;
				label_防护设置_当前状态.Text="防火墙未启用";
				label_防护设置_当前状态.ForeColor =Color.Red;
			}
			else MessageBox.Show(LastAction,"失败！",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}

		/// <summary>
		/// Compares today's date against a fixed cutoff; after that date the settings are not
		/// written.
		/// </summary>
		private void button_保存设置_Click(object sender, System.EventArgs e)
		{
			if(DateTime.Today.Date > DateTime.Parse("2009-6-3")) 
			{
				MessageBox.Show("已过试用期配置不能更改,请注册后使用！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			WriteConfigFile();
		}
		/// <summary>
		/// Starts iisreset in a hidden window without waiting for it, so the success message only
		/// means the process was started.
		/// </summary>
		private void button_重启IIS服务_Click(object sender, System.EventArgs e)
		{
			try
			{
				ProcessStartInfo proc = new ProcessStartInfo("iisreset") ;
				proc.WindowStyle=ProcessWindowStyle.Hidden;
				Process.Start(proc);
				MessageBox.Show("已通知IIS重启！", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch
			{MessageBox.Show("重新启动IIS失败,请手动重启！", "失败", MessageBoxButtons.OK, MessageBoxIcon.Information);}
		}

		/// <summary>
		/// Application.Exit also ends the message loop, closing any RegForm still open.
		/// </summary>
		private void button_退出程序_Click(object sender, System.EventArgs e)
		{
			this.Close(); 
			System.Windows.Forms.Application.Exit() ;
		}

		/// <summary>
		/// Opens a separate, non-modal registration window.
		/// </summary>
		private void button_注册信息_Click(object sender, System.EventArgs e)
		{
			this.TopMost=false;
			RegForm f = new RegForm();
			f.Show();
		}

		/// <summary>
		/// Loads Data\data.xml into a new Config. A null DataSet, or any exception while reading
		/// the first SQLInjection row (missing table, no rows, non-string column), falls back to
		/// the built-in keyword lists, and the user is told to save.
		/// </summary>
		private void ReadConfigFile()
		{
			ConfigFile=new Config();
			ConfigFile.ReadConfigFile(CurrentDirectory +"\\"+ "Data"+ "\\" + "data.xml");

			try
			{
				if(ConfigFile.ConfigDataSet  == null)
				{
					ConfigFile=new Config();
					MessageBox.Show("配置文件不存在，程序载入默认配置！\r\n设置完成后，请点击'保存设置'。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					SQLInjectionGetKeyword="?|;|and|(|)|exec|insert|select|delete|update|count|*|%|chr|mid|master|truncate|char|declare";
					SQLInjectionCookieKeyword="and|exec|insert|select|delete|update|count|chr|mid|master|truncate|char|declare";
					SQLInjectionPostKeyword="exec|insert|select|delete|update|count|chr|mid|master|truncate|char|declare";
				}
				else
				{
					// Columns 0, 1 and 2 of the first row hold the GET, COOKIE and POST strings;
					// they are lower-cased on load.
					object[] obj = ConfigFile.ConfigDataSet.Tables["SQLInjection"].Rows[0].ItemArray;
					SQLInjectionGetKeyword=((string)obj[0]).ToLower() ;
					SQLInjectionCookieKeyword=((string)obj[1]).ToLower() ;
					SQLInjectionPostKeyword=((string)obj[2]).ToLower() ;
				}
			}
			catch
			{
				ConfigFile=new Config();
				MessageBox.Show("配置文件不正确，程序载入默认配置！\r\n设置完成后，请点击'保存设置'。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				SQLInjectionGetKeyword="?|;|and|(|)|exec|insert|select|delete|update|count|*|%|chr|mid|master|truncate|char|declare";
				SQLInjectionCookieKeyword="and|exec|insert|select|delete|update|count|chr|mid|master|truncate|char|declare";
				SQLInjectionPostKeyword="exec|insert|select|delete|update|count|chr|mid|master|truncate|char|declare";
			}

			// Each non-empty string is split on '|'; empty pieces from inputs such as "and||exec"
			// and repeated keywords are skipped.
			string[] StringList;
			if(SQLInjectionGetKeyword!=null && SQLInjectionGetKeyword!="")
			{
				StringList=SQLInjectionGetKeyword.Split('|');
				listBox_过滤对象COOKIE.Items.Clear();
				for(int i=0;i<StringList.Length ;i++)
				{
					if(StringList[i] !="" && !listBox_过滤对象GET.Items.Contains(StringList[i]))
						listBox_过滤对象GET.Items.Add(StringList[i]);
				}
			}

			if(SQLInjectionCookieKeyword!=null && SQLInjectionCookieKeyword!="")
			{
				StringList=SQLInjectionCookieKeyword.Split('|');
				listBox_过滤对象COOKIE.Items.Clear();
				for(int i=0;i<StringList.Length ;i++)
				{
					if(StringList[i] !="" && !listBox_过滤对象COOKIE.Items.Contains(StringList[i]))
						listBox_过滤对象COOKIE.Items.Add(StringList[i]);
				}
			}

			if(SQLInjectionPostKeyword!=null && SQLInjectionPostKeyword!="")
			{
				StringList=SQLInjectionPostKeyword.Split('|');
				listBox_过滤对象POST.Items.Clear();
				for(int i=0;i<StringList.Length ;i++)
				{
					if(StringList[i] !="" && !listBox_过滤对象POST.Items.Contains(StringList[i]))
						listBox_过滤对象POST.Items.Add(StringList[i]);
				}
			}
		}

		/// <summary>
		/// Each list is joined with a trailing '|' and then trimmed; items "and" and "exec" give
		/// "and|exec|", then "and|exec", and an empty list gives "".
		/// </summary>
		private void WriteConfigFile()
		{
			int i;
			SQLInjectionGetKeyword="";
			for(i=0;i<listBox_过滤对象GET.Items.Count ;i++)
				SQLInjectionGetKeyword=SQLInjectionGetKeyword +listBox_过滤对象GET.Items[i].ToString() +"|";
			SQLInjectionGetKeyword=SQLInjectionGetKeyword.Trim('|');

			SQLInjectionCookieKeyword="";
			for(i=0;i<listBox_过滤对象COOKIE.Items.Count ;i++)
				SQLInjectionCookieKeyword=SQLInjectionCookieKeyword +listBox_过滤对象COOKIE.Items[i].ToString() +"|";
			SQLInjectionCookieKeyword=SQLInjectionCookieKeyword.Trim('|');

			SQLInjectionPostKeyword="";
			for(i=0;i<listBox_过滤对象POST.Items.Count ;i++)
				SQLInjectionPostKeyword=SQLInjectionPostKeyword +listBox_过滤对象POST.Items[i].ToString() +"|";
			SQLInjectionPostKeyword=SQLInjectionPostKeyword.Trim('|');

			// The table keeps a single row: it is cleared and one row with the three strings is
			// added.
			ConfigFile.ConfigDataSet.Tables["SQLInjection"].Rows.Clear();
			ConfigFile.ConfigDataSet.Tables["SQLInjection"].Rows.Add(
				new Object[] {SQLInjectionGetKeyword,SQLInjectionCookieKeyword,SQLInjectionPostKeyword});
			ConfigFile.ConfigDataSet.AcceptChanges();


			try
			{
				// FileMode.Create truncates an existing data.xml or creates it; the Data folder
				// must already exist, otherwise the catch shows the error.
				FileStream fs = new FileStream(CurrentDirectory +"\\"+ "Data"+ "\\" + "data.xml",FileMode.Create);
				// Encoding.Default writes the file in the system's ANSI code page.
				XmlTextWriter w = new XmlTextWriter(fs, System.Text.Encoding.Default);
				w.WriteStartDocument();
				ConfigFile.ConfigDataSet.WriteXml(w);

				fs.Close();
				MessageBox.Show("配置已更新，重启IIS后\r\n新的设置生效！","成功！",MessageBoxButtons.OK,MessageBoxIcon.Information );
			}
			catch
			{
				MessageBox.Show("更新配置出错！", "错误！", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

	}

}
