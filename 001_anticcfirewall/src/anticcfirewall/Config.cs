/*
 * Keeps settings in a DataSet named Config with one SQLInjection table of three string keyword
 * columns, for GET, cookie and POST data. It loads them from an XML file and writes them back.
 * ReadConfigFile must run first, because it records the full path that Save later overwrites. On
 * any failure it disposes ConfigDataSet and sets it to null, and after that Save returns false.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Xml;
namespace anticcfirewall
{
	public class Config
	{
		private string configfilepath;
		public DataSet ConfigDataSet;
		public Config()
		{
			ConfigDataSet   =   new   DataSet("Config"); 
			DataColumn[] KeywordCols = new DataColumn[] { new DataColumn("SQLInjectionGetKeyword", Type.GetType("System.String")), 
																	   new DataColumn("SQLInjectionCookieKeyword", Type.GetType("System.String")),
																	   new DataColumn("SQLInjectionPostKeyword", Type.GetType("System.String"))   };
			DataTable[] dt = new DataTable[]{new DataTable("SQLInjection")};
			dt[0].Columns.AddRange(KeywordCols);
			ConfigDataSet.Tables.AddRange(dt);
			for(int i=0;i<dt.Length;i++)
			{
				dt[i].Dispose();
			}
			for(int i=0;i<KeywordCols.Length;i++)
			{
				KeywordCols[i].Dispose();
			}
		}

		public void ReadConfigFile(string ConfigFilePath)
		{
			try
			{
				// GetFullPath resolves a relative path against the current directory. Save then
				// writes to the same absolute file even if that directory changes later.
				configfilepath = Path.GetFullPath(ConfigFilePath);
				if(File.Exists(configfilepath))
				{
					// IgnoreSchema reads the data into the table and columns built in the
					// constructor and ignores any inline schema.
					ConfigDataSet.ReadXml(configfilepath,XmlReadMode.IgnoreSchema);
				}
				else
				{
					throw new Exception("配置文件不存在");
				}
			}
			catch
			{
				ConfigDataSet.Dispose();
				ConfigDataSet = null;
			}
		}
		public void Dispose()
		{
			if(ConfigDataSet != null)	ConfigDataSet.Dispose();
		}

		public bool Save()
		{
			// A null DataSet means ReadConfigFile failed, so there is nothing to write.
			if(ConfigDataSet == null)
				return false;
			// Save also returns false when ReadConfigFile was never called, since no path is
			// known.
			if(configfilepath != null && configfilepath.Length > 0)
			{
				ConfigDataSet.AcceptChanges();
				try
				{
					FileStream fs = new FileStream(configfilepath,FileMode.Create);
					XmlTextWriter xml = new XmlTextWriter(fs, Encoding.Default);
					xml.WriteStartDocument();
					ConfigDataSet.WriteXml(xml);

					fs.Close();
					return true;
				}
				catch{}
			}
			return false;
		} 
	}
}
