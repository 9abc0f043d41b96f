/*
 * Runs a SQL text query against one of three databases through a single shared static connection.
 * Each method returns the filled DataSet, or null on a SqlException, and records the failure in
 * Degiskenler flags. Every method closes the connection and rewrites its connection string before
 * building the command.
 */
using System.Data;
using System.Data.SqlClient;

public class Sp
{
    /// <summary>
    /// This connection is shared by all three methods. ConnectionString can only be changed while
    /// the connection is closed, which is why each method closes it first; Fill then opens and
    /// closes it itself.
    /// </summary>
    public static SqlConnection cn1 = new SqlConnection();
    public static DataSet SQLCalistirZedFULL(string SQL)
    {

        // Cleared here and set to 1 on failure, so after the call it shows whether this query
        // failed.
        MelveTra._00.Degiskenler.sphatali = "";

        cn1.Close();
        // The server comes from IP_LINK, with port 1433 given explicitly.
        cn1.ConnectionString = "Server=" + MelveTra._00.Degiskenler.IP_LINK + ",1433;Database=ZedFULL;UID=YOUR_DB_USER;password=YOUR_DB_PASSWORD;Application Name=ZedFULL";

        SqlCommand komut = new SqlCommand(SQL, cn1);
        komut.CommandTimeout = 240;
        komut.CommandType = CommandType.Text;

        DataSet ds = new DataSet();
        SqlDataAdapter adaptor = new SqlDataAdapter(komut);
        try
        {
            adaptor.Fill(ds);
            return ds;
        }
        catch (SqlException)
        {
            MelveTra._00.Degiskenler.sphatali = "1";
            // sql_hata is set on failure but never reset here, so it keeps marking any earlier
            // failure.
            MelveTra._00.Degiskenler.sql_hata = "1";
            return null;
        }
    }
    /// <summary>
    /// Unlike the other two methods, this one leaves sphatali untouched; a failure shows only
    /// through sql_hata and the null result.
    /// </summary>
    public static DataSet SQLCalistirSD(string SQL)
    {

        cn1.Close();
        cn1.ConnectionString = "Server=" + MelveTra._00.Degiskenler.IP_LINK + ",1433;Database=Sample_sd;UID=YOUR_DB_USER;password=YOUR_DB_PASSWORD;Application Name=Sample_sd";

        SqlCommand komut = new SqlCommand(SQL, cn1);
        komut.CommandTimeout = 240;
        komut.CommandType = CommandType.Text;

        System.Data.DataSet ds = new System.Data.DataSet();
        SqlDataAdapter adaptor = new SqlDataAdapter(komut);
        try
        {
            adaptor.Fill(ds);
            return ds;
        }
        catch (SqlException)
        {
            MelveTra._00.Degiskenler.sql_hata = "1";

            return null;
        }
    }
    public static DataSet SQLCalistirNatro(string SQL)
    {

        MelveTra._00.Degiskenler.sphatali = "";

        cn1.Close();
        // Uses a fixed server instead of IP_LINK.
        cn1.ConnectionString = "Server=203.0.113.10;Database=YOUR_DATABASE;UID=YOUR_DB_USER;password=YOUR_DB_PASSWORD;Application Name=YOUR_DATABASE";

        SqlCommand komut = new SqlCommand(SQL, cn1);
        komut.CommandTimeout = 240;
        komut.CommandType = CommandType.Text;

        System.Data.DataSet ds = new System.Data.DataSet();
        SqlDataAdapter adaptor = new SqlDataAdapter(komut);
        try
        {
            adaptor.Fill(ds);
            return ds;
        }
        catch (SqlException)
        {
            MelveTra._00.Degiskenler.sphatali = "1";
            // A failure here also sets ip_kac to 1, in addition to sphatali.
            MelveTra._00.Degiskenler.ip_kac = "1";
            return null;
        }
    }
}
