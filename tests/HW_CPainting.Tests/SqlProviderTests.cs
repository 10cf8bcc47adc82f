/*
 * Calls SqlProvider directly against the database the fixture fills, checking plain reads, paged
 * reads with a total count, single-value lookups and counts, writes, the id generator, DateDiff
 * and error propagation. The constructor takes the SiteFixture only so that xUnit builds it, rows
 * included, before these tests run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;

// SqlProvider against the SQL Server stand-in, with the tests' own ConnectionString and the fixture's rows
[Collection("site")]
public class SqlProviderTests
{
    public SqlProviderTests(SiteFixture site)
    {
    }

    /// <summary>
    /// Drains and closes the reader, joining the column's values with spaces.
    /// </summary>
    static string Read(SqlDataReader reader, string column)
    {
        List<string> values = new List<string>();
        while (reader.Read())
        {
            values.Add(reader[column].ToString());
        }
        reader.Close();
        return string.Join(" ", values);
    }

    [Fact]
    public void ExecuteSimpleSql_ReadsRows()
    {
        SqlProvider sp = new SqlProvider();
        sp.sqlString = "SELECT Title FROM GH_ImgsBaseInfo WHERE CreatorInfoID = 'A3'";
        Assert.Equal("鹊华秋色<图>", Read(sp.ExecuteSimpleSql(), "Title"));
        sp.Close();
    }

    [Fact]
    public void ExecuteSql_ReadsOnePageAndCountsAllRows()
    {
        SqlProvider sp = new SqlProvider();
        sp.sqlString = "SELECT RenteriaID id,Title FROM GH_ImgsBaseInfo;ORDER BY id";
        // Five rows a page: page 2 holds the sixth to tenth ids and dataCount counts all 12 rows;
        // page 4 lies beyond the three pages and still returns P01–P05.
        sp.PageRow = 5;
        sp.PageNum = 2;
        Assert.Equal("P06 P07 P08 P09 P10", Read(sp.ExecuteSql(), "id"));
        Assert.Equal(12, sp.dataCount);
        sp.PageNum = 4;
        Assert.Equal("P01 P02 P03 P04 P05", Read(sp.ExecuteSql(), "id"));
        sp.Close();
    }

    [Fact]
    public void Lookups_FindValuesAndCount()
    {
        SqlProvider sp = new SqlProvider();
        Assert.Equal("pw1", sp.GetFieldValueByField("UserPWD", "GH_User", "usercode", "u1"));
        // An unmatched lookup gives an empty string.
        Assert.Equal("", sp.GetFieldValueByField("UserPWD", "GH_User", "usercode", "nobody"));
        Assert.Equal("10", sp.GetValueCount("RenteriaID", "GH_ImgsBaseInfo", "CreatorInfoID", "A1"));
        Assert.Equal(12, sp.GetCount("SELECT COUNT(*) FROM GH_ImgsBaseInfo"));
        // Each column in the first list is matched to the value at the same index in the second; 宋
        // together with A2 selects only P11.
        Assert.Equal("P11", sp.GetListByValue("RenteriaID", "GH_ImgsBaseInfo", new List<string> { "Dynasty", "CreatorInfoID" }, new List<string> { "宋", "A2" }));
        sp.Close();
    }

    [Fact]
    public void ExecuteCommand_WritesRows()
    {
        SqlProvider sp = new SqlProvider();
        // Emptying cm_sn first makes the lookups return an empty string when no row exists; after
        // the insert the NULL sq also reads back as an empty string.
        sp.sqlString = "DELETE FROM cm_sn";
        sp.ExecuteCommand();
        Assert.Equal("", sp.GetNetGateCompany());
        sp.sqlString = "INSERT INTO cm_sn(id,sn,sq,qymc) VALUES('1','SN-001',NULL,'画院')";
        sp.ExecuteCommand();
        Assert.Equal("SN-001", sp.GetNetGateSN());
        Assert.Equal("", sp.GetNetGateSq());
        Assert.Equal("画院", sp.GetNetGateCompany());
        sp.Close();
    }

    [Fact]
    public void GetID_GivesANewIdEachTime()
    {
        SqlProvider sp = new SqlProvider();
        // Each read of getID yields a new value, BUSI followed by 20 digits.
        string first = sp.getID;
        string second = sp.getID;
        Assert.Matches("^BUSI[0-9]{20}$", first);
        Assert.NotEqual(first, second);
        // another caller's row, inserted and not yet read, stays
        SiteFixture.Exec("INSERT INTO dual (sID) VALUES ('B')");
        Assert.Matches("^BUSI[0-9]{20}$", sp.getID);
        Assert.Equal(1, sp.GetCount("SELECT COUNT(*) FROM dual"));
        sp.Close();
    }

    [Fact]
    public void DateDiff_CountsWholeDaysInHours()
    {
        SqlProvider sp = new SqlProvider();
        // From 8:00 on day 1 to 11:30 on day 3 is 48 hours for two days plus 3.5, which gives
        // 51.5.
        Assert.Equal("51.5", sp.DateDiff(new DateTime(2024, 1, 1, 8, 0, 0), new DateTime(2024, 1, 3, 11, 30, 0)));
        sp.Close();
    }

    [Fact]
    public void FailingStatement_ThrowsSqlException()
    {
        SqlProvider sp = new SqlProvider();
        sp.sqlString = "SELECT Title FROM NoSuchTable";
        // A missing table surfaces as SqlException from ExecuteSimpleSql rather than as an empty
        // reader.
        Assert.Throws<SqlException>(() => sp.ExecuteSimpleSql());
        sp.Close();
    }
}
