/*
 * This test round-trips EcIni on a temp file. It sets values in two sections, reads them back,
 * checks the written text, then deletes one key and one section and confirms the rest remains.
 */
using System;
using System.IO;
using Evvanix.Common;
using Xunit;

public class EcIniTests
{
	[Fact]
	public void Values_are_set_read_and_deleted_by_key_and_by_section()
	{
		string ini = Path.Combine(Path.GetTempPath(), "ecini-" + Guid.NewGuid().ToString("N") + ".ini");
		try
		{
			Assert.True(EcIni.SetValue(ini, "Site", "Port", "80"));
			Assert.True(EcIni.SetValue(ini, "Site", "Name", "news"));
			Assert.True(EcIni.SetValue(ini, "Other", "Keep", "1"));
			// Lookups ignore the case of both the section and the key.
			Assert.Equal("80", EcIni.GetValue(ini, "site", "PORT"));
			Assert.Equal("news", EcIni.GetValue(ini, "Site", "Name"));
			// Sections and keys are written in the order they were first set, one per line with
			// CRLF endings.
			Assert.Equal("[Site]\r\nPort=80\r\nName=news\r\n[Other]\r\nKeep=1\r\n", File.ReadAllText(ini));

			Assert.True(EcIni.DelKey(ini, "Site", "Port"));
			Assert.Equal("", EcIni.GetValue(ini, "Site", "Port"));
			Assert.Equal("news", EcIni.GetValue(ini, "Site", "Name"));

			Assert.True(EcIni.DelSection(ini, "Site"));
			Assert.Equal("", EcIni.GetValue(ini, "Site", "Name"));
			Assert.Equal("1", EcIni.GetValue(ini, "Other", "Keep"));
			// A missing file or key reads as an empty string, not null.
			Assert.Equal("", EcIni.GetValue(ini + ".missing", "Site", "Name"));
		}
		finally
		{
			File.Delete(ini);
		}
	}
}
