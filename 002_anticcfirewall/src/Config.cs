/*
 * Loads the injection keyword settings from an XML file into a one-table DataSet whose three
 * string columns hold the GET, cookie and POST keyword lists. Reading happens in the constructor.
 * On any failure the DataSet is disposed and the public ConfigDataSet field is set to null. That
 * null is the only failure signal callers get, and Initialize checks it.
 */
using System;
using System.Data;
using System.IO;

namespace anticcfirewall
{
    public class Config
    {
        /// <summary>
        /// Public so callers read the table directly; it is null after a failed load.
        /// </summary>
        public DataSet ConfigDataSet = new DataSet("Config");
        private string configfilepath;

        public Config(string ConfigFilePath)
        {
            DataTable[] dt = new DataTable[1];
            
            dt[0] = new DataTable("SQLInjection");

            DataColumn[] dc = new DataColumn[3]; 
            dc[0] = new DataColumn("SQLInjectionGetKeyword", System.Type.GetType("System.String"));
            dc[1] = new DataColumn("SQLInjectionCookieKeyword", System.Type.GetType("System.String"));
            dc[2] = new DataColumn("SQLInjectionPostKeyword", System.Type.GetType("System.String"));
            dt[0].Columns.AddRange(dc);//绑定表的列
            
            ConfigDataSet.Tables.AddRange(dt);//将表添加到数据集

            try
            {
                configfilepath = Path.GetFullPath(ConfigFilePath);
                // IgnoreSchema loads only data that fits the predefined SQLInjection columns.
                if (File.Exists(configfilepath))
                    ConfigDataSet.ReadXml(configfilepath, XmlReadMode.IgnoreSchema);
                else
                    throw new Exception("配置文件不存在");

            }
            catch
            {
                //读取失败
                ConfigDataSet.Dispose(); ConfigDataSet = null;
            }

            for (int i = 0; i < dt.Length; i++)
                dt[i].Dispose();
            for (int i = 0; i < dc.Length; i++)
                dc[i].Dispose();
        }

        public void Dispose()
        {
            if (ConfigDataSet != null)
                ConfigDataSet.Dispose();
        }

    }
}
