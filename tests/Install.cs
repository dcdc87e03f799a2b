using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using anticcfirewall;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The admin tool as the tests run it: its install folder is Application.StartupPath (under the
/// test host, the host's folder), where this lays out Data\ from the build's copy and removes it
/// again; the window is created as Main creates it, and every message box is read and closed.
/// </summary>
public sealed class AdminTool : IDisposable
{
	public static readonly string Build = AppDomain.CurrentDomain.BaseDirectory;
	public static readonly string Dir = Application.StartupPath;
	public static readonly string DataXml = Path.Combine(Dir, "Data", "data.xml");
	public static readonly string LogDir = Path.Combine(Dir, "Data", "LogFiles", "AntiSqlInLog");
	public static readonly string Framework20 = "C:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727";

	public anticc Form;
	public List<string> Boxes;

	/// <summary>dataXml: the text of Data\data.xml, or null for none.</summary>
	public AdminTool(string dataXml, bool open = true)
	{
		Directory.CreateDirectory(Path.Combine(Dir, "Data"));
		if (dataXml != null)
			File.WriteAllText(DataXml, dataXml);
		if (open)
		{
			Form = new anticc();
			Boxes = Gui.Run(() => Form.Show());
		}
	}

	public static string ShippedDataXml
	{
		get { return File.ReadAllText(Path.Combine(Build, "Data", "data.xml")); }
	}

	public T Get<T>(string name) where T : Control
	{
		return Find<T>(Form, name);
	}

	public string[] Items(string list)
	{
		return Items(Form, list);
	}

	public static T Find<T>(Form form, string name) where T : Control
	{
		return (T)form.Controls.Find(name, true)[0];
	}

	public static string[] Items(Form form, string list)
	{
		return Find<ListBox>(form, list).Items.Cast<string>().ToArray();
	}

	/// <summary>Clicks a button as a user does and returns the texts of the message boxes it showed.</summary>
	public List<string> Click(string button)
	{
		return Gui.Run(() => Get<Button>(button).PerformClick());
	}

	public void Add(string list, string text)
	{
		Get<TextBox>("textBox_过滤对象" + list).Text = text;
		Boxes = Click("button_过滤对象" + list + "_添加");
	}

	public static void Main(params string[] args)
	{
		typeof(anticc).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
	}

	public void Dispose()
	{
		if (Form != null)
			Form.Dispose();
		foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
			f.Dispose();
		if (Directory.Exists(Path.Combine(Dir, "Data")))
			Directory.Delete(Path.Combine(Dir, "Data"), true);
	}
}

public static class Gui
{
	/// <summary>
	/// Runs action on this thread while a Windows Forms timer reads and closes each message box
	/// (they block under Mono) and hands each other window that opens to onWindow once.
	/// </summary>
	public static List<string> Run(Action action, Action<Form> onWindow = null)
	{
		List<string> texts = new List<string>();
		HashSet<Form> seen = new HashSet<Form>();
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				if (f.GetType().Name == "MessageBoxForm")
				{
					texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
					f.Close();
				}
				else if (onWindow != null && f.Visible && seen.Add(f))
					onWindow(f);
		};
		timer.Start();
		try
		{
			action();
		}
		finally
		{
			timer.Dispose();
		}
		return texts;
	}
}
