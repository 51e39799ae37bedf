/*
 * Each test builds a query string, has the page render it inside the hosted application domain
 * through Site.Get, and splits the written text into rows and cells to compare chosen columns with
 * seeded rows. xUnit makes a new instance for each test, so the constructor resets the XT dealers'
 * rows before every test, while the application host lives in a static field and is shared. The
 * cases cover separators, client filtering, a second database, the configured connection,
 * parameters sent as Base64 or Triple DES text, an empty result and the log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;
using MySqlConnector;
using Xunit;

// Runs the page in an ASP.NET application domain over bin/site, against the MariaDB database that test.sh starts,
// with rows of its own dealers.
public class OrderHistoryTests
{
    /// <summary>
    /// The logging test expects the logged parameters to be this text with the DBPWD field removed,
    /// so its field order matters there.
    /// </summary>
    const string Db = "DBIP=127.0.0.1&DBName=trading&DBUID=trading&DBPWD=trading_pw";
    /// <summary>
    /// Trimming the trailing slash first makes GetDirectoryName drop the last folder rather than
    /// just the slash: a base directory of /a/b/ gives /a.
    /// </summary>
    static readonly string SiteFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
    /// <summary>
    /// The Site type is created in the new domain and reached through a remoting proxy, which is
    /// why it derives from MarshalByRefObject.
    /// </summary>
    static readonly Site Host = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", SiteFolder);

    public OrderHistoryTests()
    {
        using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;Database=trading;Uid=trading;Pwd=trading_pw"))
        {
            connection.Open();
            // XT1 gets two serial-7 rows (clients C1 and C2) and one serial-8 row, and XT2 one
            // serial-7 row, so tests can tell dealer, serial and client filters apart.
            new MySqlCommand("DELETE FROM OrderHistory WHERE sDealerCode LIKE 'XT%';" +
                "INSERT INTO OrderHistory (nId, sDealerCode, sClientCode, sSymbol) VALUES " +
                "(7, 'XT1', 'C1', 'ABC'), (7, 'XT1', 'C2', 'DEF'), (8, 'XT1', 'C1', 'GHI'), (7, 'XT2', 'C1', 'JKL')", connection).ExecuteNonQuery();
        }
    }

    // Each row's cells in colSeq order (sSymbol is the 5th, sClientCode the 15th), after checking every row has all 70 columns.
    static string[] Cells(string body, int column, string colsep = "~", string rowsep = "\r\n")
    {
        string[][] rows = body.Split(new[] { rowsep }, StringSplitOptions.None).Select(r => r.Split(new[] { colsep }, StringSplitOptions.None)).ToArray();
        // 71 pieces means 70 column separators in every row; a trailing row separator would leave
        // a one-piece empty row and fail here.
        Assert.All(rows, r => Assert.Equal(71, r.Length));
        return rows.Select(r => r[column]).ToArray();
    }

    [Fact]
    public void PlainQueryReturnsTheDealersRowsOfTheSerialNumberWithTheGivenSeparators()
    {
        // %23 decodes to #; the expected start shows nId and the dealer code first, with empty
        // cells as nothing between separators.
        string body = Host.Get(Db + "&DealerId=XT1&lnSerialNo=7&colsep=|&rowsep=%23");
        Assert.StartsWith("7|XT1|||ABC|", body);
        Assert.Equal(new[] { "ABC", "DEF" }, Cells(body, 4, "|", "#"));
        // %09 and %0A decode to tab and line feed, so control characters work as separators.
        Assert.Equal(new[] { "ABC", "DEF" }, Cells(Host.Get(Db + "&DealerId=XT1&lnSerialNo=7&colsep=%09&rowsep=%0A"), 4, "\t", "\n"));
    }

    [Fact]
    public void ClientCodeReturnsOnlyThatClientsRows()
    {
        // Index 14 is the client code cell; of XT1's two serial-7 rows only C2's comes back.
        Assert.Equal(new[] { "C2" }, Cells(Host.Get(Db + "&DealerId=XT1&lnSerialNo=7&CallNTradeClient=C2"), 14));
    }

    [Fact]
    public void DsnBitCallsTheLongerProceduresOfTheSecondDatabase()
    {
        string query = Db.Replace("DBName=trading", "DBName=trading_dsn") + "&DBDSNBit=1&DealerId=XT1&lnSerialNo=7";
        Assert.Equal(new[] { "ABC", "DEF" }, Cells(Host.Get(query), 4));
        // The client filter also applies against the second database, leaving only C1's row.
        Assert.Equal(new[] { "ABC" }, Cells(Host.Get(query + "&CallNTradeClient=C1"), 4));
    }

    [Fact]
    public void WithoutDatabaseAddressTheConnectionStringSettingIsUsed()
    {
        // With no database fields in the query, the XT2 row must come from the database named by
        // the configured connection setting.
        Assert.Equal(new[] { "JKL" }, Cells(Host.Get("DealerId=XT2&lnSerialNo=7"), 4));
    }

    [Fact]
    public void Type1ReadsTheParametersFromBase64()
    {
        // The whole query, database fields included, travels as Base64, URL-encoded because Base64
        // can contain +, / and =.
        string enct = Convert.ToBase64String(Encoding.ASCII.GetBytes(Db + "&DealerId=XT2&lnSerialNo=7"));
        Assert.Equal(new[] { "JKL" }, Cells(Host.Get("type=1&enct=" + HttpUtility.UrlEncode(enct)), 4));
    }

    [Fact]
    public void Type2ReadsTheParametersEncryptedWithTheApiKey()
    {
        byte[] plain = Encoding.UTF8.GetBytes("DealerId=XT2&lnSerialNo=7");
        TripleDES tripleDes = TripleDES.Create();
        // Same key derivation, ECB mode and default PKCS7 padding as DecryptTDES; the site's
        // configuration must hold this key string, and the plaintext carries no database fields.
        tripleDes.Key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("order-history-key"));
        tripleDes.Mode = CipherMode.ECB;
        string enct = Convert.ToBase64String(tripleDes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        Assert.Equal(new[] { "JKL" }, Cells(Host.Get("type=2&enct=" + HttpUtility.UrlEncode(enct)), 4));
    }

    [Fact]
    public void TypeWithoutEnctOrAnotherTypeReadsThePlainQuery()
    {
        // type=2 without enct and an unknown type both fall back to the ordinary query parameters.
        Assert.Equal(new[] { "JKL" }, Cells(Host.Get("type=2&DealerId=XT2&lnSerialNo=7"), 4));
        Assert.Equal(new[] { "JKL" }, Cells(Host.Get("type=3&DealerId=XT2&lnSerialNo=7"), 4));
    }

    [Fact]
    public void NoMatchingRowAnswersNoRecordFound()
    {
        // Serial 9 has no XT1 rows, and the page answers with this bare text instead of an empty
        // row.
        Assert.Equal("No record found", Host.Get(Db + "&DealerId=XT1&lnSerialNo=9"));
    }

    [Fact]
    public void ParametersAreLoggedWithoutPasswordAndAFailureWithItsException()
    {
        // Only text written after the remembered length is read, so older entries in today's file
        // do not affect the checks.
        string log = Path.Combine(SiteFolder, "Logs", DateTime.Now.ToString("yyyyMMdd") + ".log");
        long start = File.Exists(log) ? new FileInfo(log).Length : 0;
        // The wrong password makes the connection fail, and the page then writes nothing to the
        // response.
        Assert.Equal("", Host.Get(Db.Replace("trading_pw", "wrong") + "&DealerId=XT3&lnSerialNo=7"));
        string written = File.ReadAllText(log).Substring((int)start);
        Assert.Contains("DBIP=127.0.0.1&DBName=trading&DBUID=trading&DealerId=XT3&lnSerialNo=7", written);
        Assert.DoesNotContain("wrong", written);
        Assert.Contains("MySqlException", written);
    }
}

public class Site : MarshalByRefObject
{
    public string Get(string query)
    {
        StringWriter body = new StringWriter();
        // ProcessRequest is called directly on a request carrying the given query and a response
        // writing into the StringWriter, so the result is exactly the text the page wrote.
        new FrontEnd_OrderHistory().ProcessRequest(new HttpContext(
            new HttpRequest("OrderHistory.aspx", "http://127.0.0.1/OrderHistory.aspx", query), new HttpResponse(body)));
        return body.ToString();
    }
}
