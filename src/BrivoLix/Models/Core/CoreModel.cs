/*
 * Provides UTF-8 Base64 helpers, which APIController uses to build its expected Basic header. Also
 * holds the parameter and result shapes for a paged, sortable, searchable data table.
 */
using System.Collections;
using System.Text;

namespace BrivoLix.Models.Core;

public static class CoreModel
{
    /// <summary>
    /// Encode plain text to Base64.
    /// </summary>
    public static string Base64Encode(string plainText)
    {
        // For "u:p" the bytes 75 3A 70 encode to "dTpw"; a null input throws
        // ArgumentNullException.
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainTextBytes);
    }

    /// <summary>
    /// Decode Base64 encoded string.
    /// </summary>
    public static string Base64Decode(string base64EncodedData)
    {
        // Input that is not valid Base64 throws FormatException. Bytes that are not valid UTF-8
        // decode to replacement characters.
        var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
        return Encoding.UTF8.GetString(base64EncodedBytes);
    }
}

public class DataTableParameters
{
    public int Draw { get; set; }
    public int Length { get; set; }
    /// <summary>
    /// Several sort entries can be given, each a column index and a direction string.
    /// </summary>
    public List<DataOrder> Order { get; set; }
    public Search_ Search { get; set; }
    public int Start { get; set; }

    public class Search_
    {
        public bool Regex { get; set; }
        public string Value { get; set; }
    }

    public class DataTableColumn
    {
        public int Data { get; set; }
        public string Name { get; set; }
        public bool Orderable { get; set; }
        public bool Searchable { get; set; }
        public Search_ Search { get; set; }
    }

    public class DataOrder
    {
        public int Column { get; set; }
        public string Dir { get; set; }
    }


    public class csCombobox
    {
        public string? id { get; set; }
        public string? name { get; set; }
        public string? description { get; set; }
        public string? idparent { get; set; }
        public string? fullname { get; set; }
        public string? roles { get; set; }
    }

}


/// <summary>
/// The non-generic form takes any IEnumerable as rows, while DatatableData&lt;T&gt; below fixes the
/// row type to a List&lt;T&gt;; all counts are long.
/// </summary>
public class DatatableData
{
    public IEnumerable data { get; set; }
    public long draw { get; set; }
    public long recordsTotal { get; set; }
    public long recordsFiltered { get; set; }
}
public class DatatableData<T>
{
    public List<T> data { get; set; }
    public long draw { get; set; }
    public long recordsTotal { get; set; }
    public long recordsFiltered { get; set; }
}
