/*
 * These tests run the filter in a temp install folder that the constructor builds and Dispose
 * deletes, so each test starts with only the shipped data.xml. They cover blocking GET and cookie
 * injections, case-insensitive matching, and clean requests passing. They also check that log rows
 * survive a new filter on the same day and that the log rolls to a new file when the day changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using anticcfirewall;
using Xunit;

/// <summary>
/// GodIisFireWall.dll as the IIS stand-in joins it, in an install folder laid out here: the DLL's
/// path written as Windows writes it, then Monitor for each request and Dispose at the end.
/// </summary>
public class FilterTests : IDisposable
{
	readonly string Dir = Path.Combine(Path.GetTempPath(), "filter-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// The day's log lives under Data/LogFiles/AntiSqlInLog and is named yyyyMMdd.xml from today's
	/// date.
	/// </summary>
	string TodayLog { get { return Path.Combine(Dir, "Data", "LogFiles", "AntiSqlInLog", DateTime.Today.ToString("yyyyMMdd") + ".xml"); } }

	public FilterTests()
	{
		Directory.CreateDirectory(Path.Combine(Dir, "Data"));
		File.Copy(Path.Combine(AdminTool.Build, "Data", "data.xml"), Path.Combine(Dir, "Data", "data.xml"));
	}

	public void Dispose()
	{
		Directory.Delete(Dir, true);
	}

	DataProcessing Start()
	{
		DataProcessing filter = new DataProcessing();
		// Initialize takes the DLL path with a backslash and finds Data\data.xml beside it; the
		// first test shows it returns false once that file is gone.
		Assert.True(filter.Initialize(Dir + @"\GodIisFireWall.dll"));
		return filter;
	}

	static string Monitor(DataProcessing filter, string url, string query, string cookie, out bool headOff)
	{
		// The fixed client IP is the one that appears at the end of each HttpUrl key below.
		return filter.Monitor("1", url, query, cookie, "127.0.0.1", "www.site.test", "GET", out headOff);
	}

	string[] LoggedQueries()
	{
		return XDocument.Load(TodayLog).Descendants("URL").Select(u => (string)u.Element("Query")).ToArray();
	}

	[Fact]
	public void Initialize_reads_data_xml_and_creates_the_log_folder_and_is_false_without_it()
	{
		Start().Dispose();
		Assert.True(Directory.Exists(Path.Combine(Dir, "Data", "LogFiles", "AntiSqlInLog")));
		File.Delete(Path.Combine(Dir, "Data", "data.xml"));
		Assert.False(new DataProcessing().Initialize(Dir + @"\GodIisFireWall.dll"));
	}

	[Fact]
	public void Get_injection_is_blocked_with_the_matched_value_and_logged()
	{
		DataProcessing filter = Start();
		bool headOff;
		string page = Monitor(filter, "/news.asp", "id=1%20and%201=1", "", out headOff);
		filter.Dispose();
		Assert.True(headOff);
		Assert.Contains("检测到GET注入,特征： =1 and 1=1", page);
		XElement row = XDocument.Load(TodayLog).Descendants("URL").Single();
		// The row key is the request path joined directly to the client IP, with no separator.
		Assert.Equal("/news.asp127.0.0.1", (string)row.Attribute("HttpUrl"));
		// For GET, the logged value and the block page quote the decoded match from its "="
		// onward, not the whole query.
		Assert.Equal("=1 and 1=1", (string)row.Element("Query"));
		Assert.Equal("true", (string)row.Element("HeadOff"));
	}

	[Fact]
	public void Cookie_injection_is_blocked_naming_the_keyword_and_logged()
	{
		DataProcessing filter = Start();
		bool headOff;
		string page = Monitor(filter, "/a.asp", "", "id=1%20and%201=1", out headOff);
		Assert.True(headOff);
		// For a cookie, the page names the keyword, while the log keeps the whole decoded cookie.
		Assert.Contains("检测到COOKIE注入,特征： and", page);
		Assert.Equal(new[] { "id=1 and 1=1" }, LoggedQueries());
	}

	/// <summary>
	/// Uppercase AND, and "exec" at the very start of the text, are still caught in both the query
	/// and the cookie.
	/// </summary>
	[Theory]
	[InlineData("id=1%20AND%201=1", "")]
	[InlineData("exec", "")]
	[InlineData("", "id=1%20AND%201=1")]
	[InlineData("", "exec")]
	public void Keywords_are_found_in_any_case_and_at_the_start_of_a_part(string query, string cookie)
	{
		bool headOff;
		Assert.NotEqual("", Monitor(Start(), "/a.asp", query, cookie, out headOff));
		Assert.True(headOff);
	}

	[Fact]
	public void Clean_request_passes_with_an_empty_page_and_no_log_row()
	{
		DataProcessing filter = Start();
		bool headOff;
		Assert.Equal("", Monitor(filter, "/news.asp", "id=5&name=tom", "ASPSESSIONID=abc; lang=zh", out headOff));
		Assert.False(headOff);
		// A clean request creates no log file at all.
		Assert.False(File.Exists(TodayLog));
	}

	[Fact]
	public void A_new_filter_on_the_same_day_keeps_the_earlier_rows()
	{
		bool headOff;
		DataProcessing first = Start();
		Monitor(first, "/news.asp", "id=1%20and%201=1", "", out headOff);
		first.Dispose();
		DataProcessing second = Start();
		Monitor(second, "/list.asp", "page=2;exec", "", out headOff);
		second.Dispose();
		// The second filter adds its row to the file the first one wrote, rather than replacing
		// it.
		Assert.Equal(new[] { "=1 and 1=1", "=2;exec" }, LoggedQueries());

		AntiSqlInLog log = new AntiSqlInLog();
		log.ReadDetailLog(TodayLog);
		int attack;
		// GetURLRequest looks up a row by its HttpUrl key and returns its attack count and block
		// flag; an unknown key gives false.
		Assert.True(log.GetURLRequest("/list.asp127.0.0.1", out attack, out headOff));
		Assert.Equal(1, attack);
		Assert.True(headOff);
		Assert.False(log.GetURLRequest("/other.asp127.0.0.1", out attack, out headOff));
	}

	[Fact]
	public void A_new_day_saves_the_old_file_and_starts_the_next()
	{
		string dayOne = Path.Combine(Dir, "20260101.xml"), dayTwo = Path.Combine(Dir, "20260102.xml");
		AntiSqlInLog log = new AntiSqlInLog();
		// dayOne does not exist yet, so the log starts empty. DateChange then writes dayOne and
		// switches to dayTwo, which Save writes, so each file holds only its own day's row.
		log.ReadDetailLog(dayOne);
		log.ModifURLRequest("/a.asp127.0.0.1", 1, "GET", "www.site.test", "=1 and 1=1", 1, DateTime.Now, true);
		log.DateChange(dayTwo);
		log.ModifURLRequest("/b.asp127.0.0.1", 1, "GET", "www.site.test", "=exec", 1, DateTime.Now, true);
		log.Save();
		Assert.Equal(new[] { "/a.asp127.0.0.1" }, XDocument.Load(dayOne).Descendants("URL").Select(u => (string)u.Attribute("HttpUrl")));
		Assert.Equal(new[] { "/b.asp127.0.0.1" }, XDocument.Load(dayTwo).Descendants("URL").Select(u => (string)u.Attribute("HttpUrl")));
	}
}
