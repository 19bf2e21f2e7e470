/*
 * Drives the served site over HTTP as a user's browser would. Each Get or Post stores the final
 * URL and the UTF-8 body. The next Post rebuilds the form from that body's inputs, selects and
 * textareas, then lays the caller's fields over it. PostBack wraps Post with the grid's event
 * target and argument, and RowIndex reads a row's visible index from its edit link. Query runs
 * scalar SQL on the database directly, so tests can set up or check rows beside the pages. The one
 * client and its cookie container carry the session from sign-in onward.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

// A user's browser on the served site: it keeps the session cookie and posts the page's form back
// with every field as the page holds it, changed by the fields given.
public class Browser
{
    private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new System.Uri("http://127.0.0.1:8080/") };

    public string Url { get; private set; }
    public string Html { get; private set; }

    /// <summary>
    /// Reads the sign-in page first so its hidden state fields are posted with the user id and the
    /// login button; the browser returned sits on whatever page the sign-in ends on.
    /// </summary>
    public static Browser SignIn(string userId)
    {
        Browser browser = new Browser();
        browser.Get("MainPage.aspx");
        browser.Post(new Dictionary<string, string> { { "tbUSER_ID", userId }, { "btnLOGIN", "登入" } });
        return browser;
    }

    public static object Query(string sql)
    {
        // Each call opens and closes its own connection, and ExecuteScalar returns the first
        // column of the first row, so a count comes back as a long and tests compare it with 1L.
        using (NpgsqlConnection connection = new NpgsqlConnection("Host=127.0.0.1;Database=pos;Username=pos;Password=pos;Search Path=dbo"))
        {
            connection.Open();
            return new NpgsqlCommand(sql, connection).ExecuteScalar();
        }
    }

    public void Get(string path)
    {
        Read(client.GetAsync(path).Result);
    }

    /// <summary>
    /// Posts back to the page last read, so Get or SignIn must come first; a given field replaces
    /// the page's value or adds a new one.
    /// </summary>
    public void Post(Dictionary<string, string> fields, string fileName = null, byte[] file = null)
    {
        Dictionary<string, string> form = Fields();
        foreach (KeyValuePair<string, string> field in fields)
            form[field.Key] = field.Value;
        HttpContent content = new FormUrlEncodedContent(form);
        if (file != null)
        {
            // With a file the same fields go out as multipart parts, and the file goes under the
            // upload control's name.
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in form)
                multipart.Add(new StringContent(field.Value), field.Key);
            multipart.Add(new ByteArrayContent(file), "FileUpload1", fileName);
            content = multipart;
        }
        Read(client.PostAsync(Url, content).Result);
    }

    // A command of ASPxGridView1, as its links and header lists post it.
    public void PostBack(string argument, Dictionary<string, string> fields = null)
    {
        Dictionary<string, string> form = new Dictionary<string, string> { { "__EVENTTARGET", "ASPxGridView1" }, { "__EVENTARGUMENT", argument } };
        if (fields != null)
            foreach (KeyValuePair<string, string> field in fields)
                form[field.Key] = field.Value;
        Post(form);
    }

    // The visible index of the grid's row that shows this text.
    public int RowIndex(string text)
    {
        // Splitting on "<tr" starts each piece at a row; the first piece holding both the text and
        // an edit link wins, e.g. "edit:3" gives 3, and -1 means no such row.
        foreach (string row in Html.Split(new[] { "<tr" }, System.StringSplitOptions.None))
            if (row.Contains(text) && row.Contains("edit:"))
                return int.Parse(Regex.Match(row, @"edit:(\d+)").Groups[1].Value);
        return -1;
    }

    public string Value(string name)
    {
        string value;
        return Fields().TryGetValue(name, out value) ? value : null;
    }

    private void Read(HttpResponseMessage response)
    {
        // The request URI of the response is the one after any redirect, which is how SignIn's
        // tests see which page they landed on.
        Url = response.RequestMessage.RequestUri.ToString();
        Html = Encoding.UTF8.GetString(response.Content.ReadAsByteArrayAsync().Result);
    }

    private Dictionary<string, string> Fields()
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        // Unnamed inputs are skipped, and submit, button and file inputs are left out so that only
        // the button a caller names is posted, as a browser posts only the clicked one; a missing
        // value becomes empty.
        foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            if (Attribute(input.Value, "name") != null && !Regex.IsMatch(input.Value, "type=\"(submit|button|file)\""))
                form[Attribute(input.Value, "name")] = Attribute(input.Value, "value") ?? "";
        foreach (Match select in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
        {
            // The selected option wins, else the first, as a browser picks; disabled selects are
            // left out because a browser does not post them.
            Match option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            if (!option.Success)
                option = Regex.Match(select.Groups[2].Value, "<option value=\"([^\"]*)\"");
            if (Attribute(select.Groups[1].Value, "name") != null && !select.Groups[1].Value.Contains("disabled") && option.Success)
                form[Attribute(select.Groups[1].Value, "name")] = WebUtility.HtmlDecode(option.Groups[1].Value);
        }
        // One leading newline is dropped, as browsers drop the one that ASPxMemo writes before its
        // text.
        foreach (Match textarea in Regex.Matches(Html, "<textarea([^>]*)>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
            form[Attribute(textarea.Groups[1].Value, "name")] = WebUtility.HtmlDecode(textarea.Groups[2].Value);
        return form;
    }

    private static string Attribute(string tag, string name)
    {
        // Matches only a space before the name and a double-quoted value, which is how the page's
        // markup writes attributes; the value comes back HTML-decoded.
        Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
        return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
    }
}
