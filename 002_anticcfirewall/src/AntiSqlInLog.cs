/*
 * Keeps a log of blocked requests as an in-memory DataSet and writes it to an XML file. The
 * constructor builds four tables. Two are single-row parent tables (AllURL, AllSite) whose hidden
 * computed key columns are fixed at 0 and 1. The other two are child tables (URL, Site) whose
 * hidden default-valued columns match those keys, so nested relations place each child row under
 * that one parent when the data is serialized. ReadDetailLog or DateChange sets the file path,
 * ModifURLRequest and GetURLRequest insert, update and look up URL rows by their HttpUrl key, and
 * Save writes the whole dataset back to that path.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;

namespace anticcfirewall
{
    public class AntiSqlInLog
    {
        /// <summary>
        /// The dataset name becomes the root element of the XML that Save writes.
        /// </summary>
        private DataSet AntiSqlInLogDataSet = new DataSet("Request");
        /// <summary>
        /// Full path of the current log file. It stays null until ReadDetailLog or DateChange sets
        /// it, and Save writes nothing while it is null or empty.
        /// </summary>
        private string antisqlinlogfilepath;

        public AntiSqlInLog()
        {
            DataTable[] dt = new DataTable[4];
            DataColumn[] dc = new DataColumn[4];
            DataRelation[] dr = new DataRelation[2];

            //所有URL表
            dt[0] = new DataTable("AllURL");
            // Computed column: the expression "0" gives every AllURL row the key 0, and
            // MappingType.Hidden keeps the column out of the written XML.
            dc[0] = new DataColumn("ALLURL_URL_ID", System.Type.GetType("System.Int32"), @"0", MappingType.Hidden);
            dt[0].Columns.Add(dc[0]);

            // One parent row must exist so URL rows, whose hidden key defaults to 0, have a parent
            // to nest under.
            dt[0].Rows.Add(dt[0].NewRow());

            //所有站点表
            dt[1] = new DataTable("AllSite");
            // Same scheme as AllURL with the fixed key 1; this row is the parent for Site rows.
            dc[1] = new DataColumn("ALLSITE_SITE_ID", System.Type.GetType("System.Int32"), @"1", MappingType.Hidden);
            dt[1].Columns.Add(dc[1]);
            
            dt[1].Rows.Add(dt[1].NewRow());

            //子URL表
            dt[2] = new DataTable("URL");
            dc[2] = new DataColumn("ALLURL_URL_ID", System.Type.GetType("System.Int32"));
            dc[2].ColumnMapping = MappingType.Hidden;
            // A default of 0 equals the AllURL key, so rows added without setting this column join
            // the single AllURL parent.
            dc[2].DefaultValue = 0;
            dt[2].Columns.Add(dc[2]);

            DataColumn[] dc22 = new DataColumn[8];
            dc22[0] = new DataColumn("HttpUrl", System.Type.GetType("System.String"));
            dc22[0].ColumnMapping = MappingType.Attribute;
            // HttpUrl is written as an XML attribute and is the primary key, which lets
            // SearchURLRequest use Rows.Find. Adding a second row with the same value throws.
            dc22[0].Unique = true;
            dc22[0].AllowDBNull = false; //不允许空值
            // ReadOnly blocks changes to an existing row's key, so ModifURLRequest updates only
            // the other columns.
            dc22[0].ReadOnly = true;//将列设置为只读？
            dc22[1] = new DataColumn("SiteNumber", System.Type.GetType("System.Int32"));
            dc22[2] = new DataColumn("Method", System.Type.GetType("System.String"));
            dc22[3] = new DataColumn("ClientIP", System.Type.GetType("System.String"));
            dc22[4] = new DataColumn("Query", System.Type.GetType("System.String"));
            dc22[5] = new DataColumn("Attack", System.Type.GetType("System.Int32"));
            dc22[6] = new DataColumn("VisitTime", System.Type.GetType("System.DateTime"));
            dc22[7] = new DataColumn("HeadOff", System.Type.GetType("System.Boolean"));

            dt[2].Columns.AddRange(dc22);//绑定表的列
            dt[2].PrimaryKey = new DataColumn[] { dc22[0] };//设置主键

            //子站点表
            dt[3] = new DataTable("Site");
            dc[3] = new DataColumn("ALLSITE_SITE_ID", System.Type.GetType("System.Int32"));
            dc[3].ColumnMapping = MappingType.Hidden;
            // A default of 1 ties each Site row to the AllSite parent key.
            dc[3].DefaultValue = 1;
            dt[3].Columns.Add(dc[3]);

            DataColumn[] dc33 = new DataColumn[8];
            // Number is the Site key: written as an attribute, unique and non-null like HttpUrl.
            dc33[0] = new DataColumn("Number", System.Type.GetType("System.Int32"));
            dc33[0].ColumnMapping = MappingType.Attribute;
            dc33[0].Unique = true;
            dc33[0].AllowDBNull = false; //不允许空值
            dc33[0].ReadOnly = true;//将列设置为只读？
            dc33[1] = new DataColumn("Degree", System.Type.GetType("System.Int32"));
            dc33[2] = new DataColumn("FlowRate", System.Type.GetType("System.Int64"));
            dc33[3] = new DataColumn("OverFlow", System.Type.GetType("System.Boolean"));
            dc33[4] = new DataColumn("HeadOff", System.Type.GetType("System.Boolean"));
            dc33[5] = new DataColumn("HeadOffCause", System.Type.GetType("System.Int32"));
            dc33[6] = new DataColumn("Log", System.Type.GetType("System.Boolean"));
            dc33[7] = new DataColumn("LogCause", System.Type.GetType("System.Int32"));
            
            dt[3].Columns.AddRange(dc33);//绑定表的列
            dt[3].PrimaryKey = new DataColumn[] { dc33[0] };//设置主键


            AntiSqlInLogDataSet.Tables.AddRange(dt);//将表添加到数据集
            // With createConstraints false no foreign-key constraint is made. Nested = true makes
            // WriteXml emit each child row inside its parent's element, and ReadXml reads it back
            // the same way.
            dr[0] = new DataRelation("ALLURL_URL_ID", dc[0], dc[2], false);
            dr[0].Nested = true;
            dr[1] = new DataRelation("ALLSITE_SITE_ID", dc[1], dc[3], false);
            dr[1].Nested = true;
            AntiSqlInLogDataSet.Relations.AddRange(dr);


            for (int i = 0; i < dt.Length; i++)
                dt[i].Dispose();
            for (int i = 0; i < dc.Length; i++)
                dc[i].Dispose();
            for (int i = 0; i < dc22.Length; i++)
                dc22[i].Dispose();
            for (int i = 0; i < dc33.Length; i++)
                dc33[i].Dispose();
        }


        // 在当前URL日志中增加一条记录
        private void AddURLRequest(string HttpUrl, int SiteNumber, string Method, string ClientIP, string Query, int Attack,
                                DateTime VisitTime, bool HeadOff)
        {
            // The new row takes ALLURL_URL_ID from its default. Rows.Add throws if HttpUrl is null
            // or already present, so ModifURLRequest checks SearchURLRequest first.
            DataRow dr = AntiSqlInLogDataSet.Tables["URL"].NewRow();
            dr["HttpUrl"] = HttpUrl;
            dr["SiteNumber"] = SiteNumber;
            dr["Method"] = Method;
            dr["ClientIP"] = ClientIP;
            dr["Query"] = Query;
            dr["Attack"] = Attack;
            dr["VisitTime"] = VisitTime;
            dr["HeadOff"] = HeadOff;

            AntiSqlInLogDataSet.Tables["URL"].Rows.Add(dr);
        }

        // 在当前URL日志中寻找这样的URL
        private DataRow SearchURLRequest(string HttpUrl)
        {
            // Find searches by the HttpUrl primary key and returns null when no row matches.
            return AntiSqlInLogDataSet.Tables["URL"].Rows.Find(HttpUrl);
        }





        /// <summary>
        /// Loads an existing log file into the dataset and makes it the Save target. The
        /// placeholder parent rows are removed before ReadXml so parent rows from the file take
        /// their place; afterwards each parent table is brought back to one row, or given a fresh
        /// one if the file had none. Any failure, including a missing file, ends in the catch,
        /// which only restores parent rows. Unless GetFullPath itself failed, the path is already
        /// set, so later saves still go to it.
        /// </summary>
        public void ReadDetailLog(string AntiSqlInLogFilePath)
        {
            try
            {
                antisqlinlogfilepath = Path.GetFullPath(AntiSqlInLogFilePath);
                if (File.Exists(antisqlinlogfilepath))
                {
                    // The constructor's placeholder rows are still in the Added state, so Delete
                    // removes them from the collection outright.
                    AntiSqlInLogDataSet.Tables["AllURL"].Rows[0].Delete();
                    AntiSqlInLogDataSet.Tables["AllSite"].Rows[0].Delete();
                    // IgnoreSchema reads the file into the tables built by the constructor and
                    // ignores any inline schema.
                    AntiSqlInLogDataSet.ReadXml(antisqlinlogfilepath, XmlReadMode.IgnoreSchema);
                    AntiSqlInLogDataSet.Tables["AllSite"].Columns["ALLSITE_SITE_ID"].Expression = "1";

                    // The file may hold no AllURL element or several; this step keeps one parent
                    // row for the nested URL rows.
                    if (AntiSqlInLogDataSet.Tables["AllURL"].Rows.Count == 0)
                        AntiSqlInLogDataSet.Tables["AllURL"].Rows.Add(AntiSqlInLogDataSet.Tables["AllURL"].NewRow());
                    else
                        for (int i = 1; i < AntiSqlInLogDataSet.Tables["AllURL"].Rows.Count; i++)
                            AntiSqlInLogDataSet.Tables["AllURL"].Rows[i].Delete();


                    if (AntiSqlInLogDataSet.Tables["AllSite"].Rows.Count == 0)
                        AntiSqlInLogDataSet.Tables["AllSite"].Rows.Add(AntiSqlInLogDataSet.Tables["AllSite"].NewRow());
                    else
                        for (int i = 1; i < AntiSqlInLogDataSet.Tables["AllSite"].Rows.Count; i++)
                            AntiSqlInLogDataSet.Tables["AllSite"].Rows[i].Delete();

                }
                else
                    throw new Exception("AntiSqlInLog日志文件不存在");
            }
            catch
            {
                // Reached on a missing file or any read error. A parent row is added only where
                // the table is empty, so rows already loaded stay.
                if (AntiSqlInLogDataSet.Tables["AllURL"].Rows.Count == 0)
                    AntiSqlInLogDataSet.Tables["AllURL"].Rows.Add(AntiSqlInLogDataSet.Tables["AllURL"].NewRow());
                if (AntiSqlInLogDataSet.Tables["AllSite"].Rows.Count == 0)
                    AntiSqlInLogDataSet.Tables["AllSite"].Rows.Add(AntiSqlInLogDataSet.Tables["AllSite"].NewRow());
            }
        }

        /// <summary>
        /// Day rollover. The current rows are saved to the old path before the URL table is cleared
        /// and the path is switched. Reversing the order would write an empty table to the old
        /// file, or yesterday's rows to the new one. Site rows are kept across days.
        /// </summary>
        public void DateChange(string AntiSqlInLogFilePath)
        {
            Save();
            
            AntiSqlInLogDataSet.Tables["URL"].Clear();
            antisqlinlogfilepath = Path.GetFullPath(AntiSqlInLogFilePath);
        }

        /// <summary>
        /// Inserts or updates a row by HttpUrl and returns whether it differs from the last saved
        /// state. A missing key adds a row and returns true; an existing row gets every column
        /// except the read-only key overwritten. A row added since the last Save stays Added and
        /// returns true; for a row accepted by Save, the result depends on whether these
        /// assignments move it out of Unchanged.
        /// </summary>
        public bool ModifURLRequest(string HttpUrl, int SiteNumber, string Method, string ClientIP, string Query, int Attack,
                                DateTime VisitTime, bool HeadOff)
        {
            DataRow dr = SearchURLRequest(HttpUrl);

            if (dr == null)
            {
                AddURLRequest(HttpUrl, SiteNumber, Method, ClientIP, Query, Attack, VisitTime, HeadOff);
                return true;
            }
            else
            {
                dr["SiteNumber"] = SiteNumber;
                dr["Method"] = Method;
                dr["ClientIP"] = ClientIP;
                dr["Query"] = Query;
                dr["Attack"] = Attack;
                dr["VisitTime"] = VisitTime;
                dr["HeadOff"] = HeadOff;

                if (dr.RowState != DataRowState.Unchanged)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Reports the stored Attack and HeadOff values for HttpUrl. When no row matches, the
        /// outputs are 0 and false and the method returns false.
        /// </summary>
        public bool GetURLRequest(string HttpUrl, out int Attack, out bool HeadOff)
        {
            DataRow dr = SearchURLRequest(HttpUrl);

            if (dr == null)
            {
                Attack = 0;
                HeadOff = false;
                return false;
            }

            Attack = (int)dr["Attack"];
            HeadOff = (bool)dr["HeadOff"];
            return true;
        }

        /// <summary>
        /// Replaces the file at the current path with the whole dataset, preceded by an XML
        /// declaration and a stylesheet processing instruction. AcceptChanges runs first: it marks
        /// each row Unchanged, which is the baseline ModifURLRequest compares against. Write errors
        /// are swallowed, so callers cannot tell whether the file was written.
        /// </summary>
        public void Save()
        {
            if (antisqlinlogfilepath != null && antisqlinlogfilepath.Length > 0)
            {
                AntiSqlInLogDataSet.AcceptChanges();

                try
                {
                    // FileMode.Create truncates an existing file, so each save holds the full
                    // current state rather than appending.
                    FileStream fs = new FileStream(antisqlinlogfilepath, FileMode.Create);
                    // Encoding.Default is the system's ANSI code page.
                    XmlTextWriter writer = new XmlTextWriter(fs, System.Text.Encoding.Default);
                    writer.WriteStartDocument();
                    // The href is relative, so a viewer resolves it against the log file's own
                    // folder.
                    writer.WriteProcessingInstruction("xml-stylesheet", "type='text/xsl' href='../../LogStyle/AntiSqlInLogStyle.xsl'");

                    // Hidden key columns are not written; the nested relations put URL rows inside
                    // the AllURL element and Site rows inside AllSite.
                    AntiSqlInLogDataSet.WriteXml(writer);
                    fs.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Releases the dataset without saving it first.
        /// </summary>
        public void Dispose()
        {
            if (AntiSqlInLogDataSet != null)
                AntiSqlInLogDataSet.Dispose();
        }
    }
}
