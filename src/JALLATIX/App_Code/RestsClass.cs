using System.Data.SqlClient;

public class RestsClass
{
    /// <summary>
    /// IP 是否在允许的 IP 段内（表 GH_IPRange，StartIP、EndIP 为 GetIPNumber 解码的编码串）
    /// </summary>
    /// <param name="ip">IpToLong 得到的 IP 数字</param>
    /// <returns></returns>
    public bool CheckIP(long ip)
    {
        SqlProvider sp = new SqlProvider();
        sp.sqlString = "SELECT StartIP,EndIP FROM GH_IPRange";
        SqlDataReader reader = sp.ExecuteSimpleSql();
        bool isAllowed = false;
        while (reader.Read())
        {
            if (ip >= sp.GetIPNumber(reader["StartIP"].ToString()) && ip <= sp.GetIPNumber(reader["EndIP"].ToString()))
            {
                isAllowed = true;
                break;
            }
        }
        sp.Close();
        return isAllowed;
    }
}
