/*
 * Wraps one open SQL Server connection and runs queries on it: paged reads, single-value lookups,
 * counts, datasets and non-query commands. It also has helpers for DES encryption of text, random
 * digit codes, IPv4 number conversion and hour differences. The constructor opens the connection
 * at once and Close releases it, so each instance should be closed when the caller is done. Paging
 * works through shared state: sqlString holds the query and PageNum and PageRow hold the page.
 * ExecuteSql counts rows into dataCount and then runs the paging query that makeOraString builds
 * into strOra. Most lookup helpers put caller-given column and table names into the SQL text and
 * pass only the compared value as a parameter.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.Security;
using System.Security.Cryptography;
using System.Web;
using System.Net;
using System.Text;

public class SqlProvider
{
    /// <summary>
    /// DES key and initialisation vector passed to the encryptor in Encry; DES takes 8 bytes for
    /// each.
    /// </summary>
    static byte[] _key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    static byte[] _iv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    /// <summary>
    /// Total row count of the base query, set by ExecuteSql and read through dataCount.
    /// </summary>
    private int iDataCount;
    /// <summary>
    /// Page number (counted from 1) and rows per page. Both are write-only and default to zero, so
    /// they must be set before ExecuteSql or oraString; otherwise the TOP counts in the paging
    /// query come out as zero or negative.
    /// </summary>
    private int iPageNum;
    private int iPageRows;

    /// <summary>
    /// Read when the instance is created. If the configuration has no entry named ConnectionString,
    /// the indexer returns null and creating the instance fails with a NullReferenceException.
    /// </summary>
    private string strConn = System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString.ToString();
    private System.Data.SqlClient.SqlConnection conn;

    /// <summary>
    /// The last reader handed out by ExecuteSql or ExecuteSimpleSql, which Close closes. Each of
    /// those calls overwrites it, so an earlier reader is no longer tracked here.
    /// </summary>
    private System.Data.SqlClient.SqlDataReader dtr;

    /// <summary>
    /// strSql may hold two parts split by ';': the base query before it, and a tail clause after it
    /// that is appended after each derived table. strOra holds the paging query built from them.
    /// </summary>
    private string strSql = "";
    private string strOra = "";

    public SqlProvider()
    {
        conn = new System.Data.SqlClient.SqlConnection();
        conn.ConnectionString = strConn;
        // The connection stays open for the life of the instance and every method shares it; only
        // Close shuts it.
        conn.Open();
    }

    public string sqlString
    {
        set
        {
            strSql = value;
            // Clears any paging query built for the previous SQL so it cannot be read back for the
            // new one.
            strOra = "";
        }
        get
        {
            return strSql;
        }
    }

    public string oraString
    {
        get
        {
            // Rebuilt on every read from the current sqlString, PageNum and PageRow. It skips the
            // fallback to page one that ExecuteSql applies.
            this.makeOraString();
            return strOra;
        }
    }

    public int PageNum 
    {
        set
        {
            iPageNum = value;
        }

    }

    public int PageRow
    {
        set
        {
            iPageRows = value;
        }
    }

    /// <summary>
    /// Builds the paging query for iPageNum: take the first iEnd rows of the base query, then drop
    /// every row whose id also appears in the first iStart rows. For page 3 with 10 rows per page,
    /// iStart is 20 and iEnd is 30, so rows 21 to 30 come back. The base query must return a column
    /// named id. The tail is appended to both TOP subqueries and to the outer query, so all three
    /// see the same ordering.
    /// </summary>
    private void makeOraString()
    {
        string[] strSqls;
        string str1 = "";
        string str2 = "";

        // Only the first two parts are used, so text after a second ';' is ignored. Without any
        // ';' the tail is empty.
        strSqls = strSql.Split(';');
        if (strSqls.Length > 1)
        {
            str1 = strSqls[0].ToString();
            str2 = strSqls[1].ToString();
        }
        else
        {
            str1 = strSqls[0].ToString();
            str2 = "";
        }
        int iStart = (iPageNum-1) * iPageRows;
        int iEnd = iPageNum * iPageRows ;

        strOra= "select a.* from (select top  " + iEnd.ToString() + "  * from (" + str1 + " ) a  " + str2 + ") a where not exists(select id from (select top " + iStart.ToString() + " id from (" + str1 + "  ) b " + str2 + ") b where a.id=b.id) " + str2;
    }

    /// <summary>
    /// Builds the same query as makeOraString() but for the given page instead of iPageNum;
    /// ExecuteSql uses it to force page 1.
    /// </summary>
    private void makeOraString(int iPage)
    {
        string[] strSqls;
        string str1 = "";
        string str2 = "";

        strSqls = strSql.Split(';');
        if (strSqls.Length > 1)
        {
            str1 = strSqls[0].ToString();
            str2 = strSqls[1].ToString();
        }
        else
        {
            str1 = strSqls[0].ToString();
            str2 = "";
        }
        int iStart = (iPage - 1) * iPageRows;
        int iEnd = iPage * iPageRows;
        strOra = "select a.* from (select top  " + iEnd.ToString() + "  * from (" + str1 + " ) a  " + str2 + ") a where not exists(select id from (select top " + iStart.ToString() + " id from (" + str1 + "  ) b " + str2 + ") b where a.id=b.id)  " + str2;
    }

    /// <summary>
    /// Runs the paged query and returns an open reader on the shared connection. The caller must
    /// close that reader, or call Close, before running another command on this connection, unless
    /// the connection string allows multiple active result sets.
    /// </summary>
    public System.Data.SqlClient.SqlDataReader ExecuteSql()
    {
        string[] strSqls;
        strSqls = strSql.Split(';');
        string sqlRowNum;
        // Counts the rows of the base query alone; the tail after ';' is left out of the count.
        sqlRowNum="select count(1) rownum_ from (" + strSqls[0].ToString() + ") a ";
        int iRowNum = 0;
        System.Data.SqlClient.SqlCommand comRwnum = new System.Data.SqlClient.SqlCommand(sqlRowNum, conn);
        dtr = comRwnum.ExecuteReader();
        if (dtr.Read())
        {
            iRowNum = dtr.GetInt32(0);
        }
        dtr.Close();
        dtr.Dispose(); 
        iDataCount = iRowNum;

        // If the requested page starts past the last row, page 1 is returned instead. Example:
        // with 15 rows and 10 per page, page 3 starts at row 21 and 15 < 21, so page 1 is built;
        // page 2 starts at row 11 and is kept.
        if ((iDataCount) < ((iPageNum - 1) * iPageRows + 1))
        {
            this.makeOraString(1);
        }
        else
        {
            this.makeOraString();
        }
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strOra, conn);
        dtr = com.ExecuteReader();
        // Disposing the command leaves the reader open; it stays in dtr for Close.
        com.Dispose();
        return dtr;
    }

    /// <summary>
    /// Runs the whole sqlString with no counting or paging. The returned open reader follows the
    /// same closing rules as ExecuteSql.
    /// </summary>
    public System.Data.SqlClient.SqlDataReader ExecuteSimpleSql()
    {
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strSql, conn);
        dtr = com.ExecuteReader();
        com.Dispose();
        return dtr;
    }

    /// <summary>
    /// Returns an adapter over the base query (the part before ';') without filling it. The caller
    /// fills it, and the adapter uses this instance's open connection.
    /// </summary>
    public System.Data.SqlClient.SqlDataAdapter ExecuteAdapterSql()
    {
        string[] strSqls;
        strSqls = strSql.Split(';');

        SqlDataAdapter Sqld = new SqlDataAdapter(strSqls[0].ToString(), conn);
        return Sqld;
    }

    /// <summary>
    /// Fills a new DataSet with the given SQL and names the first result table d_set.
    /// </summary>
    public System.Data.DataSet ExecuteDataset(string str_sql)
    {
        DataSet ds = new DataSet();
        SqlDataAdapter sda = new SqlDataAdapter(str_sql, conn);
        sda.Fill(ds, "d_set");
        return ds;
    }

    /// <summary>
    /// Does the same fill as ExecuteDataset but returns only the first table.
    /// </summary>
    public System.Data.DataTable ExecuteDataTable(string str_sql)
    {
        DataSet ds = new DataSet();
        SqlDataAdapter sda = new SqlDataAdapter(str_sql, conn);
        sda.Fill(ds, "d_set");
        return ds.Tables[0];
    }

    /// <summary>
    /// Stays zero until ExecuteSql has run. It holds the row count of the whole base query, not the
    /// number of rows on the returned page.
    /// </summary>
    public int dataCount 
    {
        get
        {
            return iDataCount;
        }
    }

    /// <summary>
    /// Runs sqlString as a non-query and discards the number of affected rows.
    /// </summary>
    public void ExecuteCommand()
    {
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strSql,conn);
        com.ExecuteNonQuery();
        com.Dispose();
    }

    /// <summary>
    /// Produces an id by inserting a row into table dual, reading the identity value from that
    /// insert, and deleting the row again. The value is zero-padded to 20 digits after the prefix
    /// BUSI, so identity 42 gives BUSI followed by eighteen zeros and 42. Each read of this
    /// property runs these three statements.
    /// </summary>
    public string getID
    {
        get
        {
            string str_id = "";
            System.Data.SqlClient.SqlCommand com1 = new System.Data.SqlClient.SqlCommand("insert into dual (sID) values ('B')", conn);
            com1.ExecuteNonQuery();
            com1.Dispose();

            // @@IDENTITY is read on the same connection, right after the insert and in the same
            // session.
            System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand("SELECT 'BUSI'+RIGHT('00000000000000000000' + CAST(@@IDENTITY AS varchar(20)), 20) AS id", conn);
            System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
            if (dtr.Read())
            {
                str_id = dtr.GetString(0);
            }
            dtr.Close();
            dtr.Dispose();
            com.Dispose();

            // Removes the row just inserted; by this point the id string has already been read.
            System.Data.SqlClient.SqlCommand com2 = new System.Data.SqlClient.SqlCommand("delete from dual where id = @@IDENTITY", conn);
            com2.ExecuteNonQuery();
            com2.Dispose();

            return str_id;
        }
    }

    /// <summary>
    /// 返回一段字符
    /// </summary>
    public string GetCountId(string strsql)
    {
        // Returns the first column of the first row as text, or "0" when there is no row or that
        // value is blank. GetString expects a character column.
        string strProcCount = strsql;

        string iProcCount = "0";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read() && dtr[0].ToString().Trim() != "")
        {
            iProcCount = dtr.GetString(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }
    /// <summary>
    /// Works like GetCountId but returns an empty string when there is no row, and makes no blank
    /// or NULL check before GetString.
    /// </summary>
    public string GetGroup(string strsql)
    {
        string strProcCount = strsql;

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr.GetString(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }
    /// <summary>
    /// Reads sn from the first row that cm_sn returns, or an empty string when the table has no
    /// rows.
    /// </summary>
    public string GetNetGateSN()
    {
        string strProcCount = "select sn from cm_sn";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr.GetString(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }
   
    /// <summary>
    /// Reads id from the first row of cm_sn, or an empty string when the table has no rows.
    /// </summary>
    public string GetNetGateId()
    {
        string strProcCount = "select id from cm_sn";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr.GetString(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }
    /// <summary>
    /// Reads sq from the first row. A NULL value is treated like no row and gives an empty string.
    /// </summary>
    public string GetNetGateSq()
    {
        string strProcCount = "select sq from cm_sn";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read() && !dtr.IsDBNull(0))
        {
            iProcCount = dtr.GetString(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }

    /// <summary>
    /// max() makes the query return exactly one row, which is NULL when cm_sn is empty. The
    /// IsDBNull check turns both that case and a NULL name into an empty string.
    /// </summary>
    public string GetNetGateCompany()
    {
        string strProcCount = "select max(qymc) as qymc from cm_sn";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read() && !dtr.IsDBNull(0))
        {
            iProcCount = dtr.GetString(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }
    public int GetFieldCount(string strTable, string strID)
    {
        string strProcCount = "SELECT count(phone_num) FROM " + strTable + " WHERE phone_num=@id or phone_gsdh=@id";

        int iProcCount = 0;
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        // A null id is sent as an empty string, because AddWithValue with a null value would leave
        // the parameter without a value.
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr.GetInt32(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }

 
    /// <summary>
    /// Returns the first column of the first row as an int, or 0 when the query returns no rows.
    /// GetInt32 needs an int column, which COUNT() produces.
    /// </summary>
    public int GetCount(string str_sql)
    {
        string strProcCount = str_sql;

        int iProcCount = 0;
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr.GetInt32(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();
        return iProcCount;
    }
    /// <summary>
    /// Behaves the same as GetCount.
    /// </summary>
    public int GetRecCount(string str_sql)
    {
        string strProcCount = str_sql;

        int iProcCount = 0;
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr.GetInt32(0);
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();
        return iProcCount;
    }

    /// <summary>
    /// Looks up strField in the first row whose USER_CODE equals strID. The value is read back by
    /// the name strField, so it must be a plain column name or alias present in the result. NULL
    /// reads as an empty string.
    /// </summary>
    public string GetFieldValueUser(string strField, string strTable, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE USER_CODE=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }


    /// <summary>
    /// Returns the largest id among users with this USER_NAME. max() always yields one row, so no
    /// match gives NULL, which ToString turns into an empty string.
    /// </summary>
    public string GetFieldValueUserName(string strID)
    {
        string strProcCount = "SELECT max(id) as id FROM CM_USER WHERE USER_NAME=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr["id"].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }

    /// <summary>
    /// Works like GetFieldValueUserName but returns the largest user_code.
    /// </summary>
    public string GetFieldUserName(string strID)
    {
        string strProcCount = "SELECT max(user_code) as id FROM CM_USER WHERE USER_NAME=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr["id"].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }


    /// <summary>
    /// Does the same lookup as GetFieldValueUser, with ID as the key column.
    /// </summary>
    public string GetFieldValue(string strField, string strTable, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE ID=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }

    /// <summary>
    /// General form of the single-value lookup, where the caller names the key column in
    /// strWhereField.
    /// </summary>
    public string GetFieldValueByField(string strField, string strTable, string strWhereField, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE  " + strWhereField + "=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }

    /// <summary>
    /// Selects the expression strValue1 but reads the column named strField, so strField must name
    /// a column or alias that strValue1 produces. For example, strValue1 "count(*) as n" is read
    /// back with strField "n".
    /// </summary>
    public string GetFieldValueByField(string strValue1,string strField, string strTable, string strWhereField, string strID)
    {
        string strProcCount = "SELECT " + strValue1 + " FROM " + strTable + " WHERE  " + strWhereField + "=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }

    /// <summary>
    /// Counts the non-NULL values of strField in rows whose strWhereField equals strID and returns
    /// the number as text. COUNT always yields one row, so no match gives "0".
    /// </summary>
    public string GetValueCount(string strField, string strTable, string strWhereField, string strID)
    {
        string strProcCount = "SELECT COUNT(" + strField + ") num  FROM " + strTable + " WHERE  " + strWhereField + "=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr["num"].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }



    /// <summary>
    /// strWhere is placed after WHERE exactly as given, with no parameters. Returns an empty string
    /// when no row matches, since max() is then NULL.
    /// </summary>
    public string GetMaxValueByWhere(string strField, string strTable, string strWhere)
    {
        string strProcCount = "SELECT max(" + strField + ") num  FROM " + strTable + " WHERE  " + strWhere;
        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr["num"].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }
    /// <summary>
    /// Returns the first column of the first row as text, or an empty string when there are no rows
    /// or the value is NULL.
    /// </summary>
    public string GetNumCount(string sql)
    {
        string strProcCount = sql;

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[0].ToString();
        }

        dtr.Dispose();
        dtr.Close();
        com.Dispose();

        return iProcCount;
    }
    /// <summary>
    /// Returns true only when the first matching row has a non-empty value in strField. No match, a
    /// NULL value or an empty string all give false.
    /// </summary>
    public bool GetRepeatByValue(string strField, string strTable, string strWhereField, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE  " + strWhereField + "=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        if (iProcCount == "")
        {
            dtr.Dispose();
            dtr.Close();
            com.Dispose();
            return false;
        }
        else
        {
            dtr.Dispose();
            dtr.Close();
            com.Dispose();
            return true;
        }
    }

    public string GetListByValue(string strID, string strTable, List<string> strWhere, List<string> strValues)
    {
        string strProcCount = "select " + strID + " from " + strTable + " where 1=1 ";
        for (int i = 0; i < strWhere.Count; ++i)
        {
            strProcCount = strProcCount + " and " + strWhere[i] + " = @p" + i;
        }

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        for (int i = 0; i < strWhere.Count; ++i)
        {
            com.Parameters.AddWithValue("@p" + i, strValues[i] ?? "");
        }
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strID].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();
        return iProcCount;
    }
    /// <summary>
    /// Does the same single-value lookup, keyed on hfid.
    /// </summary>
    public string GetFieldValueHfid(string strField, string strTable, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE hfid=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();
        return iProcCount;
    }
    public string GetFieldValuePhone(string strField, string strTable, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE phone_num=@id or phone_gsdh=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();
        return iProcCount;
    }
    /// <summary>
    /// Does the same single-value lookup, keyed on expert_id.
    /// </summary>
    public string GetFieldValueZjsj(string strField, string strTable, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE expert_id=@id ";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();
        return iProcCount;
    }
    /// <summary>
    /// Does the same single-value lookup, keyed on phone_gsdh only.
    /// </summary>
    public string GetFieldValueBgdh(string strField, string strTable, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE phone_gsdh=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Dispose();
        dtr.Close();
        com.Dispose();
        return iProcCount;
    }
    /// <summary>
    /// 根据时间获当前距离时间
    /// </summary>
    /// <param name="DateTime1"></param>
    /// <param name="DateTime2"></param>
    /// <returns></returns>
    public string DateDiff(DateTime DateTime1, DateTime DateTime2)
    {
        TimeSpan TS1 = new TimeSpan(DateTime1.Ticks);
        TimeSpan TS2 = new TimeSpan(DateTime2.Ticks);
        // Duration() makes the difference absolute, so the order of the two arguments does not
        // matter.
        TimeSpan TS3 = TS1.Subtract(TS2).Duration();

        // Returns whole hours plus the minutes component as a fraction of an hour, rounded to two
        // places; seconds are dropped. Example: 1 h 20 min gives 1 + 0.33, returned as "1.33", and
        // 2 h 30 min gives "2.5". The decimal separator follows the current culture.
        return Convert.ToString((int)TS3.TotalHours + Math.Round((TS3.Minutes/60.0),2));
    }

    /// <summary>
    /// Does the same single-value lookup, keyed on buyer_orgid.
    /// </summary>
    public string GetFieldBuyValue(string strField, string strTable, string strID)
    {
        string strProcCount = "SELECT " + strField + " FROM " + strTable + " WHERE buyer_orgid=@id";

        string iProcCount = "";
        System.Data.SqlClient.SqlCommand com = new System.Data.SqlClient.SqlCommand(strProcCount, conn);
        com.Parameters.AddWithValue("@id", strID ?? "");
        System.Data.SqlClient.SqlDataReader dtr = com.ExecuteReader();
        if (dtr.Read())
        {
            iProcCount = dtr[strField].ToString();
        }
        dtr.Close();
        dtr.Dispose();
        com.Dispose();

        return iProcCount;
    }
 
    /// <summary>
    /// 生成随机数 0开始的随机数
    /// </summary>
    /// <param name="num">随机数位数</param>
    /// <returns></returns>
    public string GetRandCode(int num)
    {
        string strList = "9876543210123456789";
        StringBuilder strCode = new StringBuilder();
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            byte[] buffer = new byte[4];
            for (int i = 0; i < num; ++i)
            {
                rng.GetBytes(buffer);
                // Each position draws four random bytes, reduces the unsigned value modulo one
                // less than strList.Length, and appends the character at that index. The result
                // has exactly num characters, and a num of zero or less gives an empty string.
                strCode.Append(strList[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)(strList.Length - 1))]);
            }
        }
        return strCode.ToString();
    }

    /// <summary>
    /// Encrypts the UTF-8 bytes of the text with DES using _key and _iv, then writes each cipher
    /// byte as a decimal number with dots between them. For example, cipher bytes 12, 200 and 7 are
    /// written as "12.200.7". Null, empty or whitespace-only input returns an empty string.
    /// </summary>
    public string Encry(string strString)
    {
        if (string.IsNullOrWhiteSpace(strString))
        {
            return "";
        }

        DESCryptoServiceProvider Dcsp = new DESCryptoServiceProvider();
        ICryptoTransform Trans = Dcsp.CreateEncryptor(_key, _iv);
        byte[] Bytes = System.Text.Encoding.UTF8.GetBytes(strString);
        // With the provider's default padding the cipher length is a whole multiple of 8 bytes,
        // even for short input.
        byte[] ChangedBytes = Trans.TransformFinalBlock(Bytes, 0, Bytes.Length);

        StringBuilder SBRtn = new StringBuilder();

        for (int int_Index = 0; int_Index < ChangedBytes.Length; int_Index++)
        {
            if (int_Index == 0)
                SBRtn.Append(ChangedBytes[int_Index]);
            else
                SBRtn.Append("." + ChangedBytes[int_Index]);
        }

        return SBRtn.ToString();
    }

    /// <summary>
    /// 转换IP地址为数字
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <returns></returns>
    public static long IpToLong(IPAddress ipAddress)
    {
        int power = 3;
        long ret = 0;

        foreach (byte b in ipAddress.GetAddressBytes())
        {
            ret += (long)b << (8 * power--);
        }
        return ret;
    }

    /// <summary>
    /// 数字转换成IP地址
    /// </summary>
    /// <param name="longIP"></param>
    /// <returns></returns>
    public IPAddress LongToIp(long longIP)
    {
        // Reverses IpToLong: byte i from the low end goes to position 3 - i, so 3232235786 gives
        // 192.168.1.10. Bits above the lowest 32 are ignored.
        byte[] IPbyte = new byte[4];

        for (int i = 0; i < 4; i++)
        {
            IPbyte[3 - i] = (byte)((longIP >> (8 * i)) & 0xFF);
        }
        IPAddress ip = new IPAddress(IPbyte);
        return ip;
    }

    /// <summary>
    /// Raises each character code by 14 and parses the result as a long. The shifted text must form
    /// an integer, otherwise long.Parse throws a FormatException.
    /// </summary>
    public long GetIPNumber(string hasEncryIpString)
    {
        char[] separator = hasEncryIpString.ToCharArray();

        StringBuilder newIP = new StringBuilder();

        for (int index = 0; index < separator.Length; index++)
        {
            newIP.Append((char)(separator[index] + 14));
        }

        return long.Parse(newIP.ToString());
    }

    /// <summary>
    /// Closes the last reader handed out, then the connection; the instance cannot run queries
    /// afterwards.
    /// </summary>
    public void Close()
    {
        if (dtr != null)
        {
            dtr.Close();
            dtr.Dispose();
        }
        conn.Close();
        conn.Dispose();
    }
}
