/*
 * Checks the notice page end to end, from sign-in rights through adding, editing, querying,
 * filtering, expanding and uploading. Each test signs in afresh, acts through Post or PostBack,
 * and checks the returned HTML and, where stored state matters, the table through Query. Tests
 * that add rows give them a Guid subject, so they find their own row and do not clash across runs.
 * The assertions rely on the sample notices, stores and users being in the database.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NUnit.Framework;

// The jobs of ECR_PostDoc.aspx, driven over HTTP on the site that run.sh serves with its sample data.
[TestFixture]
public class PostDocTests
{
    /// <summary>
    /// Prefix of the grid's edit-form field names, e.g. Edit + "SUBJECT" posts as
    /// "ASPxGridView1$edit_SUBJECT".
    /// </summary>
    private const string Edit = "ASPxGridView1$edit_";
    /// <summary>
    /// First day of the current month: the page's default begin date, and the create date of the
    /// notice that the edit test inserts.
    /// </summary>
    private static readonly DateTime MonthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

    [Test]
    public void SignIn_OpensTheNoticesForAKnownUserOnly()
    {
        // An unknown user stays on the main page with the not-found message, while a known one is
        // sent on to the notice page.
        Browser browser = Browser.SignIn("nobody");
        StringAssert.EndsWith("/MainPage.aspx", browser.Url);
        StringAssert.Contains("查無此使用者", browser.Html);

        browser = Browser.SignIn("st01");
        StringAssert.EndsWith("/ECR_PostDoc.aspx?Sel=ECR_PostDoc", browser.Url);
    }

    [Test]
    public void OpenPage_StoreUserSeesHisStoresNoticesOfThisMonth()
    {
        Browser browser = Browser.SignIn("st01");

        // A store user's list holds exactly one option, his own store. Only this month's notices
        // of that store are shown, so older ones and those of another store are absent.
        Assert.AreEqual(1, Regex.Matches(Stores(browser), "<option").Count);
        StringAssert.Contains("value=\"S001\">台北店</option>", Stores(browser));
        Assert.AreEqual(MonthStart.ToString("yyyy-MM-dd"), browser.Value("deBEGDT"));
        string row = Row(browser, "年終盤點通知");
        StringAssert.Contains(">台北店</span>", row);
        StringAssert.Contains(">重要</span>", row);
        StringAssert.Contains(">有 2 個附件</span>", row);
        StringAssert.Contains(">展開可查看內容...</span>", row);
        StringAssert.Contains("onmouseover=", row);
        StringAssert.Contains(">一般</span>", Row(browser, "新品上架"));
        StringAssert.DoesNotContain("上月促銷檔期", browser.Html);
        StringAssert.DoesNotContain("台中店設備檢修", browser.Html);
    }

    [Test]
    public void OpenPage_HeadOfficeUserListsEveryStoreButHeadOffice()
    {
        // A head office user gets every store in the list except the head office code.
        Browser browser = Browser.SignIn("hq01");

        string stores = Stores(browser);
        StringAssert.Contains("value=\"S001\"", stores);
        StringAssert.Contains("value=\"S002\"", stores);
        StringAssert.DoesNotContain("H000", stores);
        StringAssert.Contains("年終盤點通知", browser.Html);
    }

    [Test]
    public void OpenPage_UserWithoutTheRightIsSentToMainPage()
    {
        // A user without the right is sent back to the main page, which keeps the Sel value.
        Browser browser = Browser.SignIn("st02");

        StringAssert.EndsWith("/MainPage.aspx?Sel=ECR_PostDoc", browser.Url);
    }

    [Test]
    public void AddNotice_SavesItWithTheStoreTheCreatorTheDatesAndTheAttachments()
    {
        string subject = "新增測試 " + Guid.NewGuid();
        Browser browser = Browser.SignIn("st01");
        // "new" opens the grid's edit form and "update" saves it. With 7 days the end date is
        // today plus 7. The files are stored as JSON of all five boxes, with empty strings for
        // unused ones. The store and creator come from the signed-in user.
        browser.PostBack("new");
        browser.PostBack("update", new Dictionary<string, string> {
            { Edit + "SUBJECT", subject }, { Edit + "MESGTIME", "7" }, { Edit + "MESGLEVEL$cbMESGLEVEL", "H" },
            { Edit + "DESCRIPTIONHTML$ASPxMemo1", "說明" }, { Edit + "FILES$tbFILES1", "a.txt" } });

        string row = Row(browser, subject);
        StringAssert.Contains(">重要</span>", row);
        StringAssert.Contains(">有 1 個附件</span>", row);
        Assert.AreEqual(string.Join("|", "S001", "林店長", "說明", "{\"tbFILES1\":\"a.txt\",\"tbFILES2\":\"\",\"tbFILES3\":\"\",\"tbFILES4\":\"\",\"tbFILES5\":\"\"}",
                DateTime.Today.ToString("yyyyMMdd"), DateTime.Today.AddDays(7).ToString("yyyyMMdd"), DateTime.Today.ToString("yyyyMMdd")),
            Browser.Query("select concat_ws('|', no_store, create_id, descriptionhtml, files, beg_date, end_date, to_char(create_dt, 'YYYYMMDD')) from pos_postdoc where subject = '" + subject + "'"));
    }

    [Test]
    public void AddNotice_RefusesAnEmptySubjectAndBadDays()
    {
        Browser browser = Browser.SignIn("st01");
        browser.PostBack("new");
        // Each entry is subject, days, field message and heading. The row count taken before must
        // be unchanged after all four, proving none was saved.
        object count = Browser.Query("select count(*) from pos_postdoc");

        foreach (string[] entry in new[] { new[] { "", "7", "主旨不可空白", "新增錯誤(主旨)" }, new[] { "x", "0", "保留天數必須大於0", "新增錯誤(保留天數)" },
                     new[] { "x", "abc", "保留天數輸入型態錯誤", "新增錯誤(保留天數)" }, new[] { "x", "", "保留天數不可空白", "新增錯誤(保留天數)" } })
        {
            browser.PostBack("update", new Dictionary<string, string> { { Edit + "SUBJECT", entry[0] }, { Edit + "MESGTIME", entry[1] } });
            StringAssert.Contains(entry[2], browser.Html);
            StringAssert.Contains(entry[3], browser.Html);
        }
        Assert.AreEqual(count, Browser.Query("select count(*) from pos_postdoc"));
    }

    [Test]
    public void EditNotice_ShowsItsAttachmentsKeepsItsStoreAndRecomputesTheDates()
    {
        string subject = "修改測試 " + Guid.NewGuid();
        // Inserted directly, with its create time one hour after the month start and a different
        // creator, so the edit's effect on both shows.
        Browser.Query("insert into pos_postdoc values ('" + Guid.NewGuid() + "', 'S001', '" + subject + "', 'L', 5, '內容', '{\"tbFILES1\":\"a.txt\",\"tbFILES2\":\"b.txt\",\"tbFILES3\":\"\",\"tbFILES4\":\"\",\"tbFILES5\":\"\"}', '陳總部', date_trunc('month', now()) + interval '1 hour', '', '')");
        Browser browser = Browser.SignIn("st01");
        browser.PostBack("edit:" + browser.RowIndex(subject));

        Assert.AreEqual("a.txt", browser.Value(Edit + "FILES$tbFILES1"));
        Assert.AreEqual("b.txt", browser.Value(Edit + "FILES$tbFILES2"));
        // While editing, the store list is disabled and the UID box is read-only and grey, so
        // neither can be changed.
        StringAssert.IsMatch("<select disabled=\"disabled\" name=\"ASPxGridView1\\$edit_NO_STORE\\$cbNO_STORE\"", browser.Html);
        StringAssert.IsMatch("readonly=\"ReadOnly\" name=\"ASPxGridView1\\$edit_UID\"[^>]*background-color:LightGrey", browser.Html);

        browser.PostBack("update", new Dictionary<string, string> { { Edit + "SUBJECT", subject + "(改)" }, { Edit + "MESGTIME", "3" } });
        // Dates are recomputed from the create date, not from today: 3 days gives a begin of the
        // month start and an end three days later. The creator becomes the editing user.
        Assert.AreEqual(string.Join("|", "S001", "林店長", 3, MonthStart.ToString("yyyyMMdd"), MonthStart.AddDays(3).ToString("yyyyMMdd")),
            Browser.Query("select concat_ws('|', no_store, create_id, mesgtime, beg_date, end_date) from pos_postdoc where subject = '" + subject + "(改)'"));

        // The renamed row is still found, since the old subject is a prefix of the new one. An
        // empty subject is refused and leaves the row as it was.
        browser.PostBack("edit:" + browser.RowIndex(subject));
        browser.PostBack("update", new Dictionary<string, string> { { Edit + "SUBJECT", "" } });
        StringAssert.Contains("修改錯誤(主旨)", browser.Html);
        Assert.AreEqual(1L, Browser.Query("select count(*) from pos_postdoc where subject = '" + subject + "(改)'"));
    }

    [Test]
    public void Query_ListsTheChosenStoresNoticesBetweenTheDates()
    {
        Browser browser = Browser.SignIn("hq01");
        // Head office asks for store S002 over last month; two edit links mean exactly two rows. A
        // later query with an empty begin date still lists last month's notice.
        browser.Post(new Dictionary<string, string> { { "cbSTORE_NO", "S002" }, { "btnQUERY", "查詢" },
            { "deBEGDT", MonthStart.AddMonths(-1).ToString("yyyy-MM-dd") }, { "deENDDT", MonthStart.AddDays(-1).ToString("yyyy-MM-dd") } });

        Assert.AreEqual(2, Regex.Matches(browser.Html, "edit:").Count);
        StringAssert.Contains("上月營業時間調整", browser.Html);
        StringAssert.Contains("上月清潔檢查", browser.Html);

        browser.Post(new Dictionary<string, string> { { "deBEGDT", "" }, { "btnQUERY", "查詢" } });
        StringAssert.Contains("上月清潔檢查", browser.Html);
    }

    [Test]
    public void Query_AnEndBeforeTheBeginIsRefusedAndReset()
    {
        Browser browser = Browser.SignIn("hq01");
        // An end before the begin, and an empty end, both raise the alert and reset the end box to
        // the begin date.
        foreach (string end in new[] { "2026-11-01", "" })
        {
            browser.Post(new Dictionary<string, string> { { "deBEGDT", "2026-11-20" }, { "deENDDT", end }, { "btnQUERY", "查詢" } });
            StringAssert.Contains("alert('查詢區間 日期迄天 不可小於 日期起天')", browser.Html);
            Assert.AreEqual("2026-11-20", browser.Value("deENDDT"));
        }
    }

    [Test]
    public void HeaderFilter_KeepsOnlyTheChosenLevelOrCreator()
    {
        Browser browser = Browser.SignIn("hq01");
        // A header filter posts the option value that the page assigned to a level or creator; -1
        // clears the filter before the next one.
        browser.PostBack("filter:MESGLEVEL:" + Regex.Match(browser.Html, "<option value=\"(\\d+)\">重要</option>").Groups[1].Value);
        StringAssert.Contains("年終盤點通知", browser.Html);
        StringAssert.DoesNotContain(">一般</span>", browser.Html);

        browser.PostBack("filter:MESGLEVEL:-1");
        browser.PostBack("filter:CREATE_ID:" + Regex.Match(browser.Html, "<option value=\"(\\d+)\">林店長</option>").Groups[1].Value);
        StringAssert.Contains("<td>林店長</td>", browser.Html);
        StringAssert.DoesNotContain("<td>陳總部</td>", browser.Html);
    }

    [Test]
    public void Details_ShowTheDescriptionAndALinkPerAttachment()
    {
        Browser browser = Browser.SignIn("st01");
        // Expanding shows the description in the memo after its leading newline, and a DOC link
        // opening a new window for each attachment; a notice with no files shows the no-attachment
        // text and no links.
        browser.PostBack("expand:" + browser.RowIndex("年終盤點通知"));

        StringAssert.IsMatch("<textarea[^>]*ASPxMemo2[^>]*>\n請於月底前完成盤點。</textarea>", browser.Html);
        StringAssert.Contains("href=\"DOC/sample-count.txt\" target=\"_blank\"", browser.Html);
        StringAssert.Contains("href=\"DOC/sample-form.txt\" target=\"_blank\"", browser.Html);
        StringAssert.DoesNotContain("expandMesg", browser.Html);

        browser.PostBack("expand:" + browser.RowIndex("新品上架"));
        StringAssert.Contains("沒有附件", browser.Html);
        StringAssert.DoesNotContain("target=\"_blank\"", browser.Html);
    }

    [Test]
    public void Upload_SavesTheFileUnderItsLinkOrAsksForOne()
    {
        string name = "upload-" + Guid.NewGuid() + ".txt";
        Browser browser = Browser.SignIn("st01");
        // An upload with no file only raises the alert.
        browser.Post(new Dictionary<string, string> { { "btnFileUpload", "上傳" } });
        StringAssert.Contains("alert('請先讀取檔案。')", browser.Html);

        // The file is saved under DOC and its name is put in the link box; fetching it returns the
        // same bytes.
        browser.Post(new Dictionary<string, string> { { "btnFileUpload", "上傳" } }, name, new byte[] { 65, 66, 67 });
        StringAssert.Contains("上傳成功", browser.Html);
        Assert.AreEqual(name, browser.Value("ASPxTextBox1"));
        browser.Get("DOC/" + name);
        Assert.AreEqual("ABC", browser.Html);

        name = "upload-" + Guid.NewGuid() + ".aspx";
        browser = Browser.SignIn("st01");
        // The server comment would vanish if the file ran as a page, so getting it back unchanged
        // shows that it is served as plain content.
        browser.Post(new Dictionary<string, string> { { "btnFileUpload", "上傳" } }, name, System.Text.Encoding.UTF8.GetBytes("A<%-- B --%>C"));
        browser.Get("DOC/" + name);
        Assert.AreEqual("A<%-- B --%>C", browser.Html);
    }

    private static string Stores(Browser browser)
    {
        // Markup of the query's store list, or empty when the page has none.
        return Regex.Match(browser.Html, "<select name=\"cbSTORE_NO\".*?</select>", RegexOptions.Singleline).Value;
    }

    private static string Row(Browser browser, string text)
    {
        // The row whose opening tag is not closed before the text, up to its end; empty when no
        // row holds the text.
        return Regex.Match(browser.Html, "<tr[^>]*>(?:(?!</tr>).)*" + Regex.Escape(text) + ".*?</tr>", RegexOptions.Singleline).Value;
    }
}
