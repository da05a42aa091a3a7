/*
 * Checks the three ways QuanLy turns a query template with {name} placeholders into SQL. One way
 * inlines quoted, escaped literals; the other two build MySQL or Oracle commands with bound
 * parameters. The data has no c, and a appears twice in the template, so the tests cover both
 * missing and repeated names.
 */
using BrivoLix.Models.Sales;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

[Collection("Program")]
public class QuanLyTests(ProgramFactory factory)
{
    private const string Stored = "select * from t where a = {a} and b = {b} and c = {c} or a2 = {a}";
    /// <summary>
    /// After JSON unescaping, b is x\' or 1=1: a backslash followed by a quote.
    /// </summary>
    private static readonly JObject Data = JObject.Parse(@"{ ""a"": ""O'Neil"", ""b"": ""x\\' or 1=1"" }");

    [Fact]
    public void GetQueryDB_QuotesAndEscapesEachValue()
    {
        string sql = new QuanLy(factory.Configuration).getQueryDB(Stored, Data);
        // Quotes are doubled and the backslash is doubled too, so b's text stays inside its
        // literal. The missing c becomes an unquoted NULL.
        Assert.Equal(@"select * from t where a = 'O''Neil' and b = 'x\\'' or 1=1' and c = NULL or a2 = 'O''Neil'", sql);
    }

    [Fact]
    public void GetQueryDB2_BindsEachNameOnceOnAnUnopenedConnection()
    {
        var built = new QuanLy(factory.Configuration).GetQueryDB2(Stored, Data, "Server=127.0.0.1;Database=jwdb");
        // The repeated {a} reuses @a, so there are three parameters, in order of first appearance.
        // c is bound as DBNull.
        Assert.Equal("select * from t where a = @a and b = @b and c = @c or a2 = @a", built.Command.CommandText);
        Assert.Equal(new object[] { "O'Neil", @"x\' or 1=1", DBNull.Value }, built.Command.Parameters.Cast<MySql.Data.MySqlClient.MySqlParameter>().Select(p => p.Value));
        Assert.Same(built.Connection, built.Command.Connection);
        Assert.Equal(System.Data.ConnectionState.Closed, built.Connection.State);
    }

    [Fact]
    public void GetQueryOra2_BindsByName()
    {
        // The connection is never opened, so no server is needed.
        var built = new QuanLy(factory.Configuration).GetQueryOra2(Stored, Data, "Data Source=127.0.0.1:1521/XE;User Id=u;Password=p");
        Assert.Equal("select * from t where a = :a and b = :b and c = :c or a2 = :a", built.Command.CommandText);
        // BindByName is needed because :a appears twice; binding by position would expect four
        // values.
        Assert.True(built.Command.BindByName);
        Assert.Equal(new[] { "a", "b", "c" }, built.Command.Parameters.Cast<Oracle.ManagedDataAccess.Client.OracleParameter>().Select(p => p.ParameterName));
        Assert.Equal("O'Neil", built.Command.Parameters["a"].Value);
        Assert.Equal(System.Data.ConnectionState.Closed, built.Connection.State);
    }
}
