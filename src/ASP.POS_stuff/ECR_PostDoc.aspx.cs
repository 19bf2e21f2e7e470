/*
 * Lists, adds and edits store-targeted message documents in a DevExpress grid whose rows come from
 * edsPOS_POSTDOC, filtered by one store number and a creation-date range. The store combo is fed
 * by edsPOS_storedat, which a user with their own store sees as that store alone, and other users
 * see as every store except the one GetUserNO_STORE_HQ returns. Page_Load, the query button and
 * the after-insert and after-update handlers each rebuild both Where strings from the session
 * user, the store combo text and the date editors. Saving a row packs the attachment textboxes of
 * the edit form into a JSON object keyed by textbox ID and derives BEG_DATE and END_DATE from
 * CREATE_DT plus MESGTIME days. The cell, detail-row and GetFiles code parse that JSON back to
 * count attachments, build download links and refill the edit form, while the upload button saves
 * a posted file under a configured folder and puts its name into a popup textbox.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Implements IRequiresSessionState so Session is readable; the handlers read
/// Session["LoginUserId"] for store and menu lookups and Session["LoginUserName"] for CREATE_ID.
/// </summary>
public class ECR_PostDoc : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    private int CONST_SUCCEED;
    private int CONST_FAILURE = 1;

    protected DevExpress.Web.ASPxEditors.ASPxComboBox cbSTORE_NO;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit deBEGDT;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit deENDDT;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnQUERY;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnEXPORT;
    protected System.Web.UI.WebControls.Panel Panel3;
    protected DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox1;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox2;
    protected System.Web.UI.WebControls.FileUpload FileUpload1;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnFileUpload;
    protected System.Web.UI.UpdatePanel UpdatePanel2;
    protected DevExpress.Web.ASPxPanel.ASPxPanel ASPxPanel2;
    protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl ASPxPopupControl1;
    protected System.Web.UI.WebControls.EntityDataSource edsPOS_POSTDOC;
    protected System.Web.UI.WebControls.EntityDataSource edsPOS_storedat;
    protected System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
    protected DevExpress.Web.ASPxTabControl.ASPxPageControl ASPxPageControl1;


    /// <summary>
    /// Searches the whole page tree for the first control of type T with the given ID, through the
    /// static overload below.
    /// </summary>
    public T FindControl<T>(string id) where T : Control
    {
        return FindControl<T>(this.Page, id);
    }

    /// <summary>
    /// Depth-first search that returns the first control of type T whose ID matches id ignoring
    /// case, or null when none is found. A child that is a T but has another ID is skipped without
    /// searching its own children; recursion goes only into children that are not a T.
    /// </summary>
    public static T FindControl<T>(Control startingControl, string id) where T : Control
    {
        T control = default(T);

        int controlCount = startingControl.Controls.Count;

        if (controlCount > 0)
        {
            for (int i = 0; i < controlCount; i++)
            {
                Control tempCtrl = startingControl.Controls[i];

                if (tempCtrl is T)
                {
                    control = startingControl.Controls[i] as T;

                    // The third argument true makes the ID comparison case-insensitive, so
                    // "aspxmemo2" would match "ASPxMemo2".
                    if (string.Compare(id, control.ID, true) == 0)
                        break;

                    // Clears the candidate so a T with the wrong ID is not returned when the loop
                    // ends without a match.
                    control = default(T);
                }
                else
                {
                    // Descends into a non-T child; a non-null result ends the whole search at that
                    // first match.
                    control = FindControl<T>(tempCtrl, id);

                    if (control != null)
                        break;
                }
            }
        }
        return control;
    }


    /// <summary>
    /// Registers the message as a startup alert under the fixed key "ALERT"; ScriptManager
    /// registers a given type and key once per response, so a second call in the same request adds
    /// no second alert.
    /// </summary>
    public void showAlert(string mesg)
    {
        ScriptManager.RegisterStartupScript(this, this.GetType(), "ALERT", "alert('" + mesg + "');", true);
    }

    /// <summary>
    /// Returns the file name stored under the key id (tbFILES1 to tbFILES5) in the FILES JSON of
    /// the grid's focused row. It returns empty while a new row is being edited, when the grid is
    /// not found, when FILES is empty or does not parse, and for any other id. For FILES
    /// {"tbFILES1":"a.pdf","tbFILES2":""} and id "tbFILES1" the result is "a.pdf".
    /// </summary>
    protected string GetFiles(string id)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();
        string files1 = string.Empty;
        string files2 = string.Empty;
        string files3 = string.Empty;
        string files4 = string.Empty;
        string files5 = string.Empty;
        string tmpS = string.Empty;

        DevExpress.Web.ASPxGridView.ASPxGridView grd = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");

        if (grd != null)
        {
            if (grd.IsNewRowEditing)
            {
                tmpS = "";
            }
            else
            {
                string FILES = string.Empty;
                // Reads the FILES column of the focused row; this is why DetailRowExpandedChanged
                // moves the focus to the expanded row.
                FILES = mainf.ISDBNULLT(grd.GetRowValues(grd.FocusedRowIndex, new string[] { "FILES" }));

                if (FILES.Length > 0)
                {
                    try
                    {
                        JObject items = JObject.Parse(FILES);

                        string[] reqItemNames = items.Properties().Select(item => item.Name).ToArray();
                        // Names and values are taken in the same property order, so index n pairs
                        // each key with its own value.
                        string[] reqItemValues = items.Properties().Select(item => item.Value.ToString()).ToArray();

                        for (int n = 0; n < items.Count; n++)
                        {
                            string tmpreqItemName = reqItemNames[n];
                            // Strips double quotes from the value text before use.
                            string tmpreqItemValue = reqItemValues[n].Replace("\"", "");

                            // Keys other than the five tbFILES names are ignored; when a key
                            // repeats, the later value wins.
                            if (tmpreqItemName.Equals("tbFILES1"))
                                files1 = tmpreqItemValue;

                            if (tmpreqItemName.Equals("tbFILES2"))
                                files2 = tmpreqItemValue;

                            if (tmpreqItemName.Equals("tbFILES3"))
                                files3 = tmpreqItemValue;

                            if (tmpreqItemName.Equals("tbFILES4"))
                                files4 = tmpreqItemValue;

                            if (tmpreqItemName.Equals("tbFILES5"))
                                files5 = tmpreqItemValue;
                        }
                    }
                    catch (Exception)
                    {
                        // Any parse error leaves all five slots empty, so a broken FILES value
                        // shows as no attachments.
                        files1 = string.Empty;
                        files2 = string.Empty;
                        files3 = string.Empty;
                        files4 = string.Empty;
                        files5 = string.Empty;
                    }

                }

                // Matching on id is case-sensitive; an id outside the five names leaves tmpS
                // empty.
                if (id.Equals("tbFILES1"))
                    tmpS = files1;

                if (id.Equals("tbFILES2"))
                    tmpS = files2;

                if (id.Equals("tbFILES3"))
                    tmpS = files3;

                if (id.Equals("tbFILES4"))
                    tmpS = files4;

                if (id.Equals("tbFILES5"))
                    tmpS = files5;
            }
        }

        return tmpS;
    }

    /// <summary>
    /// The first request checks menu rights and sets default dates and filters; every postback
    /// reapplies the store list filter and rebuilds the grid filter from the current combo and date
    /// editors before binding.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        if (!Page.IsPostBack)
        {
            // CheckUserMenu is given the login ID and the Sel query value; a result of 0 sends the
            // user back to the main page and stops here.
            if (mainf.CheckUserMenu(Session["LoginUserId"].ToString(), Request.QueryString["Sel"]) == 0)
            {
                Response.Redirect("MainPage.aspx?Sel=ECR_PostDoc");
                return;
            }
            // Subtracting (day - 1) days gives the first day of the current month; on the 17th it
            // subtracts 16 days and lands on the 1st.
            deBEGDT.Date = DateTime.Now.AddDays(-DateTime.Now.Day + 1);
            // One month ahead minus that date's day number gives the last day of the current
            // month; on the 31st before a 28-day month, AddMonths(1) gives the 28th, minus 28 days
            // returns to the 31st.
            deENDDT.Date = DateTime.Now.AddMonths(1).AddDays(-DateTime.Now.AddMonths(1).Day);

            // A non-empty store number limits the user to that single store; an empty one takes
            // the branch that lists all stores except the HQ store.
            string tmpS_NO_STORE = mainf.GetUserNO_STORE(Session["LoginUserId"].ToString());

            if (tmpS_NO_STORE.Length > 0)
            {
                edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", tmpS_NO_STORE);

                // The range uses 00:00:00 on the start day and 23:59:59 on the end day, so rows
                // created on both boundary days are included.
                edsPOS_POSTDOC.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'", tmpS_NO_STORE, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
            }
            else
            {
                tmpS_NO_STORE = mainf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());

                // Users without their own store see every store in the combo except the one
                // returned by GetUserNO_STORE_HQ.
                edsPOS_storedat.Where = string.Format("it.NO_STORE <> '{0}'", tmpS_NO_STORE);

                DataView dv = new DataView();
                // Picks at most one store, the lowest NO_STORE whose TYPE_STORE is not '1', as the
                // store shown on first load.
                SqlDataSource1.SelectCommand = "select NO_STORE from dbo.POS_storedat where TYPE_STORE<>'1' order by NO_STORE offset 0 rows fetch next 1 rows only";
                SqlDataSource1.SelectParameters.Clear();
                dv = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
                if (dv.Count > 0)
                {
                    DataTable dtable = dv.ToTable();
                    // With one row and one column the loops leave tmpS_NO_STORE as that store
                    // number; with no rows it keeps the HQ value from above.
                    foreach (DataRow dr in dtable.Rows)
                    {
                        foreach (DataColumn dc in dtable.Columns)
                        {
                            tmpS_NO_STORE = dr[dc].ToString();
                        }
                    }
                }

                edsPOS_POSTDOC.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'", tmpS_NO_STORE, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
            }

            // Selects the first combo entry before binding so the combo has a value on first
            // display.
            cbSTORE_NO.SelectedIndex = 0;
            cbSTORE_NO.DataBind();
            ASPxGridView1.DataBind();

        }
        else
        {
            // On postback the store list filter is recomputed from the session user, the same way
            // as on the first request.
            string tmpS_NO_STORE = mainf.GetUserNO_STORE(Session["LoginUserId"].ToString());

            if (tmpS_NO_STORE.Length > 0)
            {
                edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", tmpS_NO_STORE);
            }
            else
            {
                tmpS_NO_STORE = mainf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());

                edsPOS_storedat.Where = string.Format("it.NO_STORE <> '{0}'", tmpS_NO_STORE);
            }

            // The store key is the combo text up to the first ';', trimmed; text "A01; X" gives
            // "A01". Single quotes are doubled because the value sits inside a quoted literal in
            // the Where string.
            tmpS_NO_STORE = cbSTORE_NO.Text;
            string[] keyGather = tmpS_NO_STORE.Split(new Char[] { ';' });

            tmpS_NO_STORE = keyGather[0].Trim().Replace("'", "''");

            edsPOS_POSTDOC.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'", tmpS_NO_STORE, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));

            cbSTORE_NO.DataBind();
            ASPxGridView1.DataBind();
        }
    }


    /// <summary>
    /// UID, CREATE_ID and CREATE_DT are filled by code, so their editors are made read-only and
    /// grey.
    /// </summary>
    protected void ASPxGridView1_CellEditorInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewEditorEventArgs e)
    {
        string col = e.Column.FieldName;

        if (col == "UID" || col == "CREATE_ID" || col == "CREATE_DT")
        {
            e.Editor.ReadOnly = true;
            e.Editor.BackColor = System.Drawing.Color.LightGray;
        }
    }

    /// <summary>
    /// Prefills a new row: shows the description field in the edit form, sets UID, creator and
    /// creation time, and selects the first item of the store and level combos. Both combos must
    /// have at least one item, since SelectedItem is read right after.
    /// </summary>
    protected void ASPxGridView1_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView grd = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        (grd.Columns["DESCRIPTIONHTML"] as DevExpress.Web.ASPxGridView.GridViewDataColumn).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
        // A fresh GUID string is the row key; RowInserting assigns another one at save time.
        e.NewValues["UID"] = System.Guid.NewGuid().ToString();
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        e.NewValues["CREATE_DT"] = DateTime.Now;

        DevExpress.Web.ASPxGridView.GridViewDataColumn col_NO_STORE = grd.Columns["NO_STORE"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;

        DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = grd.FindEditRowCellTemplateControl(col_NO_STORE, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;

        cbNO_STORE.SelectedIndex = 0;//設定下拉選單的初始值，以免新增時發生系統錯誤

        // Copies the selected store into the new row values so the form opens with that store set.
        e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();


        DevExpress.Web.ASPxGridView.GridViewDataColumn col_MESGLEVEL = grd.Columns["MESGLEVEL"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;

        DevExpress.Web.ASPxEditors.ASPxComboBox cbMESGLEVEL = grd.FindEditRowCellTemplateControl(col_MESGLEVEL, "cbMESGLEVEL") as DevExpress.Web.ASPxEditors.ASPxComboBox;

        cbMESGLEVEL.SelectedIndex = 0;//設定下拉選單的初始值，以免新增時發生系統錯誤
        // The first level item becomes the default MESGLEVEL of a new row.
        e.NewValues["MESGLEVEL"] = cbMESGLEVEL.SelectedItem.Value.ToString();

        // Collapses every expanded detail row when the new-row form opens; StartRowEditing does
        // the same for edits.
        grd.DetailRows.CollapseAllRows();
    }

    /// <summary>
    /// Completes a row before insert. UID, creator and creation time are set again here, so
    /// CREATE_DT is the save time, not the time the form opened; the store, description and
    /// attachment values are then read from the edit-form templates.
    /// </summary>
    protected void ASPxGridView1_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
    {
        e.NewValues["UID"] = System.Guid.NewGuid().ToString();
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        e.NewValues["CREATE_DT"] = DateTime.Now;

        DevExpress.Web.ASPxGridView.ASPxGridView grd = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        if (grd != null)
        {
            //單頭
            DevExpress.Web.ASPxGridView.GridViewDataColumn col_NO_STORE = grd.Columns["NO_STORE"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = grd.FindEditRowCellTemplateControl(col_NO_STORE, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;

            // The store comes from the template combo, not from the grid's own editors.
            e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();

            DevExpress.Web.ASPxGridView.GridViewDataColumn col_DESCRIPTIONHTML = grd.Columns["DESCRIPTIONHTML"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            // Keeps the description column visible in the edit form before its memo is looked up.
            col_DESCRIPTIONHTML.EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;

            DevExpress.Web.ASPxEditors.ASPxMemo ASPxMemo1 = grd.FindEditRowCellTemplateControl(col_DESCRIPTIONHTML, "ASPxMemo1") as DevExpress.Web.ASPxEditors.ASPxMemo;

            // The text of the template memo ASPxMemo1 is what is stored as DESCRIPTIONHTML.
            e.NewValues["DESCRIPTIONHTML"] = ASPxMemo1.Text;

            //附件
            string jsonStr = string.Empty;

            DevExpress.Web.ASPxGridView.GridViewDataColumn col_FILES = grd.Columns["FILES"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            // Each ASPxTextBox in the panel adds one "ID":"Text" pair in control order; tbFILES1 =
            // "a.pdf" and tbFILES2 = "" give {"tbFILES1":"a.pdf","tbFILES2":""}. Controls of other
            // types are skipped.
            Panel pnlFILES = grd.FindEditRowCellTemplateControl(col_FILES, "pnlFILES") as Panel;

            jsonStr = "{";
            for (int n = 0; n < pnlFILES.Controls.Count; n++)
            {
                Control control = pnlFILES.Controls[n];
                if (control is DevExpress.Web.ASPxEditors.ASPxTextBox)
                {
                    DevExpress.Web.ASPxEditors.ASPxTextBox tbFILES = control as DevExpress.Web.ASPxEditors.ASPxTextBox;
                    jsonStr = jsonStr + "\"" + tbFILES.ID + "\":\"" + tbFILES.Text + "\",";
                }
            }
            //將JSON結尾的"," 抽掉改成"}"
            int pos = jsonStr.LastIndexOf(",");
            // Needs at least one textbox in the panel; with none the string is just "{", pos is -1
            // and Remove throws.
            jsonStr = jsonStr.Remove(pos, 1).Insert(pos, "}");

            e.NewValues["FILES"] = jsonStr;
        }

        //取得保留天數做自動加減
        int INT_MESGTIME = Int32.Parse(e.NewValues["MESGTIME"].ToString());

        // Goes through ToString and Convert.ToDateTime, so the value is reparsed with the current
        // culture's format.
        DateTime CREATE_DT = Convert.ToDateTime(e.NewValues["CREATE_DT"].ToString());
        DateTime END_DATE = CREATE_DT.AddDays(INT_MESGTIME);

        // Both dates are stored as yyyyMMdd text; created on the 25th of a 30-day month with
        // MESGTIME 7, END_DATE falls on the 2nd of the next month.
        e.NewValues["BEG_DATE"] = CREATE_DT.ToString("yyyyMMdd");
        e.NewValues["END_DATE"] = END_DATE.ToString("yyyyMMdd");
    }

    /// <summary>
    /// Same template reads and JSON build as RowInserting, but UID and CREATE_DT are not
    /// reassigned. CREATE_ID becomes the user who saves the edit, and BEG_DATE and END_DATE are
    /// recomputed from the row's existing CREATE_DT, so raising MESGTIME moves END_DATE later
    /// counted from creation, not from the edit.
    /// </summary>
    protected void ASPxGridView1_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();

        DevExpress.Web.ASPxGridView.ASPxGridView grd = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        if (grd != null)
        {
            //單頭
            DevExpress.Web.ASPxGridView.GridViewDataColumn col_NO_STORE = grd.Columns["NO_STORE"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = grd.FindEditRowCellTemplateControl(col_NO_STORE, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;

            e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();

            DevExpress.Web.ASPxGridView.GridViewDataColumn col_DESCRIPTIONHTML = grd.Columns["DESCRIPTIONHTML"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            col_DESCRIPTIONHTML.EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;

            DevExpress.Web.ASPxEditors.ASPxMemo ASPxMemo1 = grd.FindEditRowCellTemplateControl(col_DESCRIPTIONHTML, "ASPxMemo1") as DevExpress.Web.ASPxEditors.ASPxMemo;

            e.NewValues["DESCRIPTIONHTML"] = ASPxMemo1.Text;

            //附件
            string jsonStr = string.Empty;

            DevExpress.Web.ASPxGridView.GridViewDataColumn col_FILES = grd.Columns["FILES"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            Panel pnlFILES = grd.FindEditRowCellTemplateControl(col_FILES, "pnlFILES") as Panel;

            jsonStr = "{";
            for (int n = 0; n < pnlFILES.Controls.Count; n++)
            {
                Control control = pnlFILES.Controls[n];
                if (control is DevExpress.Web.ASPxEditors.ASPxTextBox)
                {
                    DevExpress.Web.ASPxEditors.ASPxTextBox tbFILES = control as DevExpress.Web.ASPxEditors.ASPxTextBox;
                    jsonStr = jsonStr + "\"" + tbFILES.ID + "\":\"" + tbFILES.Text + "\",";
                }
            }
            //將JSON結尾的"," 抽掉改成"}"
            int pos = jsonStr.LastIndexOf(",");
            jsonStr = jsonStr.Remove(pos, 1).Insert(pos, "}");

            e.NewValues["FILES"] = jsonStr;
        }

        // Parses the edited day count; a value RowValidating did not accept would make Int32.Parse
        // throw here.
        int INT_MESGTIME = Int32.Parse(e.NewValues["MESGTIME"].ToString());

        DateTime CREATE_DT = Convert.ToDateTime(e.NewValues["CREATE_DT"].ToString());
        DateTime END_DATE = CREATE_DT.AddDays(INT_MESGTIME);

        e.NewValues["BEG_DATE"] = CREATE_DT.ToString("yyyyMMdd");
        e.NewValues["END_DATE"] = END_DATE.ToString("yyyyMMdd");
    }

    /// <summary>
    /// Fills the detail area of a row when it is expanded or collapsed: focuses that row, copies
    /// its description into ASPxMemo2, parses its FILES JSON and adds one hyperlink per non-empty
    /// attachment into the expandFILES panel, showing expandMesg when there are none.
    /// </summary>
    protected void ASPxGridView1_DetailRowExpandedChanged(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewDetailRowEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView grd = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        if (grd != null)
        {
            // Moving the focus makes GetRowValues and GetFiles read this row.
            grd.FocusedRowIndex = e.VisibleIndex;

            //單身
            string DESCRIPTIONHTML = grd.GetRowValues(grd.FocusedRowIndex, new string[] { "DESCRIPTIONHTML" }).ToString();

            // The first ASPxMemo2 found in the grid's control tree receives the text.
            DevExpress.Web.ASPxEditors.ASPxMemo ASPxMemo2 = FindControl<DevExpress.Web.ASPxEditors.ASPxMemo>(grd, "ASPxMemo2");

            if (ASPxMemo2 != null)
            {
                ASPxMemo2.Text = DESCRIPTIONHTML;
            }
        
            //附件
            string FILES1 = string.Empty;
            string FILES2 = string.Empty;
            string FILES3 = string.Empty;
            string FILES4 = string.Empty;
            string FILES5 = string.Empty;

            string keyS = string.Empty;

            // DOCPath11 is the prefix for link URLs, while the upload button saves files under
            // DOCPath1.
            string FILEPath = System.Web.Configuration.WebConfigurationManager.AppSettings["DOCPath11"];

            // Same parsing as GetFiles, giving FILES1 to FILES5, all empty when parsing fails.
            string FILES = grd.GetRowValues(grd.FocusedRowIndex, new string[] { "FILES" }).ToString();

            if (FILES.Length > 0)
            {
                try
                {
                    JObject items = JObject.Parse(FILES);

                    string[] reqItemNames = items.Properties().Select(item => item.Name).ToArray();
                    string[] reqItemValues = items.Properties().Select(item => item.Value.ToString()).ToArray();

                    for (int n = 0; n < items.Count; n++)
                    {
                        string tmpreqItemName = reqItemNames[n];
                        string tmpreqItemValue = reqItemValues[n].Replace("\"", "");

                        if (tmpreqItemName.Equals("tbFILES1"))
                            FILES1 = tmpreqItemValue;

                        if (tmpreqItemName.Equals("tbFILES2"))
                            FILES2 = tmpreqItemValue;

                        if (tmpreqItemName.Equals("tbFILES3"))
                            FILES3 = tmpreqItemValue;

                        if (tmpreqItemName.Equals("tbFILES4"))
                            FILES4 = tmpreqItemValue;

                        if (tmpreqItemName.Equals("tbFILES5"))
                            FILES5 = tmpreqItemValue;
                    }
                }
                catch (Exception)
                {
                    FILES1 = string.Empty;
                    FILES2 = string.Empty;
                    FILES3 = string.Empty;
                    FILES4 = string.Empty;
                    FILES5 = string.Empty;
                }
            }

            DevExpress.Web.ASPxPanel.ASPxPanel expandFILES = FindControl<DevExpress.Web.ASPxPanel.ASPxPanel>(grd, "expandFILES");

            if (expandFILES != null)
            {
                // Link IDs start at 100 and grow only when a link is added, so if only FILES2 and
                // FILES4 are set the links are ASPxHyperLink100 and ASPxHyperLink101.
                int ASPxHyperLinkID = 100;
                int countFILES = 0;

                // Visits the five slots in order, so links appear in tbFILES1 to tbFILES5 order.
                for (int k = 0; k < 5; k++)
                {
                    string labelHyperLinkID = string.Empty;
                    string labelText = string.Empty;
                    string labelNavigateUrl = string.Empty;

                    keyS = string.Empty;

                    if (k == 0)
                    {
                        if (FILES1.Length > 0)
                        {
                            labelHyperLinkID = string.Format("ASPxHyperLink{0}", ASPxHyperLinkID);
                            labelText = FILES1;
                            // The URL is the configured prefix joined directly to the file name,
                            // so the prefix needs its own trailing separator.
                            labelNavigateUrl = string.Format("{0}{1}", FILEPath, FILES1);
                            countFILES += 1;
                        }
                    }

                    if (k == 1)
                    {
                        if (FILES2.Length > 0)
                        {
                            labelHyperLinkID = string.Format("ASPxHyperLink{0}", ASPxHyperLinkID);
                            labelText = FILES2;
                            labelNavigateUrl = string.Format("{0}{1}", FILEPath, FILES2);
                            countFILES += 1;
                        }
                    }

                    if (k == 2)
                    {
                        if (FILES3.Length > 0)
                        {
                            labelHyperLinkID = string.Format("ASPxHyperLink{0}", ASPxHyperLinkID);
                            labelText = FILES3;
                            labelNavigateUrl = string.Format("{0}{1}", FILEPath, FILES3);
                            countFILES += 1;
                        }
                    }

                    if (k == 3)
                    {
                        if (FILES4.Length > 0)
                        {
                            labelHyperLinkID = string.Format("ASPxHyperLink{0}", ASPxHyperLinkID);
                            labelText = FILES4;
                            labelNavigateUrl = string.Format("{0}{1}", FILEPath, FILES4);
                            countFILES += 1;
                        }
                    }

                    if (k == 4)
                    {
                        if (FILES5.Length > 0)
                        {
                            labelHyperLinkID = string.Format("ASPxHyperLink{0}", ASPxHyperLinkID);
                            labelText = FILES5;
                            labelNavigateUrl = string.Format("{0}{1}", FILEPath, FILES5);
                            countFILES += 1;
                        }
                    }

                    // An empty ID means the slot had no file, and no link is made for it.
                    if (labelHyperLinkID.Length > 0)
                    {
                        DevExpress.Web.ASPxEditors.ASPxHyperLink label = new DevExpress.Web.ASPxEditors.ASPxHyperLink();

                        label.CssPostfix = "button";
                        label.CssClass = "button mail icon";
                        label.ID = labelHyperLinkID;
                        label.Text = labelText;
                        label.NavigateUrl = labelNavigateUrl;
                        // Links open in a new browser window or tab.
                        label.Target = "_blank";

                        // Links are created in code during this event, so they are not rebuilt by
                        // the page on later requests.
                        expandFILES.Controls.Add(label);

                        ASPxHyperLinkID += 1;
                    }
                }

                DevExpress.Web.ASPxEditors.ASPxLabel expandMesg = FindControl<DevExpress.Web.ASPxEditors.ASPxLabel>(grd, "expandMesg");

                // expandMesg is shown only when no attachment link was added.
                if (countFILES == 0)
                {
                    expandMesg.Visible = true;
                }
                else
                {
                    expandMesg.Visible = false;
                }
            }

        }

    }

    /// <summary>
    /// Formats template cells as rows render: store number to store name, a placeholder for the
    /// description, level code to a label, and the FILES JSON to an attachment count.
    /// </summary>
    protected void ASPxGridView1_HtmlDataCellPrepared(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableDataCellEventArgs e)
    {
        DevExpress.Web.ASPxGridView.ASPxGridView gvDocument = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        mainlib.mainfunc mainf = new mainlib.mainfunc();

        if (gvDocument != null)
        {
            if (e.DataColumn.FieldName == "NO_STORE")
            {
                DevExpress.Web.ASPxEditors.ASPxLabel labNO_STORE = gvDocument.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labNO_STORE") as DevExpress.Web.ASPxEditors.ASPxLabel;

                dblib.cPOS_NM_STORE NM_STORE = new dblib.cPOS_NM_STORE();

                NM_STORE.MsgId = "";
                // GetPOS_NM_STORE is given a record with only NO_STORE set, and the returned
                // record's NM_STORE becomes the label text.
                NM_STORE.NO_STORE = mainf.ISDBNULLT(e.CellValue.ToString());
                NM_STORE.NM_STORE = "";
                NM_STORE.KEY_TEXT = "";

                NM_STORE = mainf.GetPOS_NM_STORE(NM_STORE);

                labNO_STORE.Text = NM_STORE.NM_STORE;

                // Finds the first cbNO_STORE in the grid and selects the item whose value equals
                // this row's store, or the only item when there is one.
                DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>(gvDocument, "cbNO_STORE");

                if (cbNO_STORE != null)
                {
                    if (cbNO_STORE.Items.Count == 1)
                    {
                        cbNO_STORE.SelectedIndex = 0;
                    }
                    else
                    {
                        for (int key = 0; key < cbNO_STORE.Items.Count; key++)
                        {
                            // The loop stops at the first matching item; with no match the
                            // selection stays as it was.
                            string tmpS = cbNO_STORE.Items[key].Value.ToString();
                            bool bGetKey = false;

                            if (tmpS.Equals(mainf.ISDBNULLT(e.CellValue.ToString())))
                            {
                                cbNO_STORE.SelectedIndex = key;
                                bGetKey = true;
                            }

                            if (bGetKey)
                                break;
                        }
                    }

                    // The store can only be picked for a new row; when an existing row is being
                    // edited the combo is disabled.
                    if (!ASPxGridView1.IsNewRowEditing)
                        cbNO_STORE.Enabled = false;


                }
            }

            if (e.DataColumn.FieldName == "DESCRIPTIONHTML")
            {
                DevExpress.Web.ASPxEditors.ASPxLabel labDESCRIPTIONHTML = gvDocument.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labDESCRIPTIONHTML") as DevExpress.Web.ASPxEditors.ASPxLabel;

                // The description itself is never shown in the list; the cell shows a hint to
                // expand the row instead.
                labDESCRIPTIONHTML.Text = "展開可查看內容...";
            }

            if (e.DataColumn.FieldName == "MESGLEVEL")
            {
                DevExpress.Web.ASPxEditors.ASPxLabel labMESGLEVEL = gvDocument.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labMESGLEVEL") as DevExpress.Web.ASPxEditors.ASPxLabel;

                // "H" shows the important label, and any other value shows the normal one; the
                // header filter uses the same H and L codes.
                if (e.CellValue.ToString() == "H")
                {
                    labMESGLEVEL.Text = "重要";
                }
                else
                {
                    labMESGLEVEL.Text = "一般";
                }
            }

            // Counts non-empty attachment values;
            // {"tbFILES1":"a.pdf","tbFILES2":"","tbFILES3":"b.doc"} shows a count of 2.
            if (e.DataColumn.FieldName == "FILES")
            {
                string tmpS = string.Empty;
                int countFILES = 0;
                DevExpress.Web.ASPxEditors.ASPxLabel labFILES = gvDocument.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labFILES") as DevExpress.Web.ASPxEditors.ASPxLabel;

                string FILES = mainf.ISDBNULLT(e.CellValue);

                if (FILES.Length > 0)
                {
                    try
                    {
                        JObject items = JObject.Parse(FILES);

                        string[] reqItemNames = items.Properties().Select(item => item.Name).ToArray();
                        string[] reqItemValues = items.Properties().Select(item => item.Value.ToString()).ToArray();

                        if (items.Count > 0)
                        {
                            for (int n = 0; n < items.Count; n++)
                            {
                                string tmpreqItemName = reqItemNames[n];
                                string tmpreqItemValue = reqItemValues[n].Replace("\"", "");

                                // The concatenated values are only used to test whether every slot
                                // is empty.
                                tmpS += tmpreqItemValue;

                                if (tmpreqItemValue.Length > 0)
                                    countFILES += 1;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A parse failure clears tmpS, so the cell ends up blank.
                        tmpS = "";
                    }
                }

                // With no file names at all the label is cleared; the return ends the handler, and
                // FILES is the last column it handles.
                if (tmpS.Length == 0)
                {
                    labFILES.Text = "";
                    return;
                }

                labFILES.Text = string.Format("有 {0} 個附件", countFILES);
            }

        }


    }

    protected void ASPxGridView1_CommandButtonInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCommandButtonEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        string tmpS_NO_STORE = mainf.GetUserNO_STORE(Session["LoginUserId"].ToString());

    }

    /// <summary>
    /// Checks that SUBJECT is filled and that MESGTIME is a positive whole number. Each failure
    /// adds a column error and a field tag to err, and any failure sets a row error prefixed by
    /// whether a new row or an existing row is being saved.
    /// </summary>
    protected void ASPxGridView1_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        bool isErr = false;
        string err = "";

        DevExpress.Web.ASPxGridView.ASPxGridView grd = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        //檢查有沒有"主旨"欄沒有填入
        if (mainf.ISDBNULLT(e.NewValues["SUBJECT"]).Length == 0)
        {
            AddError(e.Errors, ASPxGridView1.Columns["SUBJECT"], "主旨不可空白");
            err = err + "(主旨)";
            isErr = true;
        }

        //檢查有沒有"保留天數"欄沒有填入
        if (mainf.ISDBNULLT(e.NewValues["MESGTIME"]).Length == 0)
        {
            AddError(e.Errors, ASPxGridView1.Columns["MESGTIME"], "保留天數不可空白");
            err = err + "(保留天數)";
            isErr = true;
        }
        else
        {
            try
            {
                // "abc" throws a format error and lands in the catch; "0" or "-3" parses but fails
                // the greater-than-zero check.
                Int32 tmpI = Convert.ToInt32(e.NewValues["MESGTIME"].ToString());

                if (tmpI <= 0)
                {
                    AddError(e.Errors, ASPxGridView1.Columns["MESGTIME"], "保留天數必須大於0");
                    err = err + "(保留天數)";
                    isErr = true;
                }
            }
            catch (Exception ex)
            {
                AddError(e.Errors, ASPxGridView1.Columns["MESGTIME"], "保留天數輸入型態錯誤");
                // The row error text for a type error also carries the exception text.
                err = err + "(保留天數)" + ex.ToString();
                isErr = true;
            }
        }

        if (isErr)
        {
            if (ASPxGridView1.IsNewRowEditing)
            {
                e.RowError = "新增錯誤" + err;
            }
            else
            {
                e.RowError = "修改錯誤" + err;
            }

            (grd.Columns["DESCRIPTIONHTML"] as DevExpress.Web.ASPxGridView.GridViewDataColumn).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;

        }
    }

    /// <summary>
    /// Records an error for a column only if it has none yet, so the first message for a column is
    /// kept.
    /// </summary>
    private void AddError(Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> errors, DevExpress.Web.ASPxGridView.GridViewColumn column, string errorText)
    {
        if (errors.ContainsKey(column)) return;
        errors[column] = errorText;
    }

    /// <summary>
    /// Shows the description field in the edit form and collapses any expanded detail rows before
    /// an existing row is edited.
    /// </summary>
    protected void ASPxGridView1_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
    {
        DevExpress.Web.ASPxGridView.ASPxGridView grd = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        (grd.Columns["DESCRIPTIONHTML"] as DevExpress.Web.ASPxGridView.GridViewDataColumn).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;

        grd.DetailRows.CollapseAllRows();

    }



    /// <summary>
    /// Replaces the default header filter lists for three columns with values built here.
    /// </summary>
    protected void ASPxGridView1_HeaderFilterFillItems(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewHeaderFilterEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();
        dblib.cPOS_NM_STORE NM_STORE = new dblib.cPOS_NM_STORE();

        if (e.Column.FieldName == "NO_STORE")
        {
            e.Values.Clear();

            DataView dv = new DataView();
            // The query returns one column, so the inner loop runs once per store name.
            SqlDataSource1.SelectCommand = "select NM_STORE from dbo.POS_storedat order by NO_STORE";
            SqlDataSource1.SelectParameters.Clear();
            dv = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
            if (dv.Count > 0)
            {
                DataTable dtable = dv.ToTable();
                foreach (DataRow dr in dtable.Rows)
                {
                    foreach (DataColumn dc in dtable.Columns)
                    {
                        NM_STORE.MsgId = "";
                        NM_STORE.NO_STORE = "";
                        NM_STORE.NM_STORE = mainf.ISDBNULLT(string.Format("{0}", dr[dc].ToString()));
                        NM_STORE.KEY_TEXT = "";

                        // Looks up the store number for each name; the filter item shows the name
                        // but filters on the number.
                        NM_STORE = mainf.GetPOS_NO_STORE(NM_STORE);

                        e.AddValue(string.Format("{0}", dr[dc].ToString()), string.Empty, string.Format("[NO_STORE] = '{0}'", NM_STORE.NO_STORE));
                    }
                }
            }
        }

        if (e.Column.FieldName == "CREATE_ID")
        {
            e.Values.Clear();

            DataView dv = new DataView();
            // Lists every user name from SYS_USERDAT, not only those that created rows.
            SqlDataSource1.SelectCommand = "SELECT USER_NAME FROM DBO.SYS_USERDAT ORDER BY USER_NAME";
            SqlDataSource1.SelectParameters.Clear();
            dv = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
            if (dv.Count > 0)
            {
                DataTable dtable = dv.ToTable();
                foreach (DataRow dr in dtable.Rows)
                {
                    foreach (DataColumn dc in dtable.Columns)
                    {
                        // The filter is a substring match, so a name contained in a longer name
                        // also matches rows of that longer name.
                        e.AddValue(string.Format("{0}", dr[dc].ToString()), string.Empty, string.Format("[CREATE_ID] like '%{0}%'", dr[dc].ToString()));
                    }
                }
            }
        }

        if (e.Column.FieldName == "MESGLEVEL")
        {
            e.Values.Clear();

            // Fixed items map the normal label to code L and the important label to code H.
            e.AddValue(string.Format("{0}", "一般"), string.Empty, string.Format("[MESGLEVEL] = '{0}'", "L"));
            e.AddValue(string.Format("{0}", "重要"), string.Empty, string.Format("[MESGLEVEL] = '{0}'", "H"));
        }
    }

    /// <summary>
    /// Saves a posted file into the folder from DOCPath1 and writes its file name into ASPxTextBox1
    /// of the upload popup; with no file only an alert is shown.
    /// </summary>
    protected void btnFileUpload_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView grd = this.FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");

        (grd.Columns["DESCRIPTIONHTML"] as DevExpress.Web.ASPxGridView.GridViewDataColumn).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;

        DevExpress.Web.ASPxPopupControl.ASPxPopupControl ASPxPopupControl1 = this.FindControl<DevExpress.Web.ASPxPopupControl.ASPxPopupControl>("ASPxPopupControl1");

        FileUpload uploadControl = FindControl<FileUpload>(ASPxPopupControl1, "FileUpload1");

        // 瀏覽器支援功能。
        HttpBrowserCapabilities currentCapabilities = Request.Browser;
        string browserName = currentCapabilities.Browser;
        // HasFile is checked on the control found inside the popup, while the save below goes
        // through the FileUpload1 field.
        if (uploadControl.HasFile)
        {
            string FILEPath = System.Web.Configuration.WebConfigurationManager.AppSettings["DOCPath1"];

            string filename = string.Empty;

            // For Firefox and Chrome the name is cut to its last path segment with
            // Path.GetFileName; other browsers use FileUpload1.FileName.
            if (browserName.Equals("Firefox") || browserName.Equals("Chrome"))
            {
                filename = System.IO.Path.GetFileName(FileUpload1.PostedFile.FileName);
            }
            else
            {
                filename = FileUpload1.FileName;
            }

            // Path and name are joined directly, so DOCPath1 needs a trailing separator;
            // HttpPostedFile.SaveAs overwrites an existing file with the same name.
            FileUpload1.SaveAs(FILEPath + filename);

            DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox1 = FindControl<DevExpress.Web.ASPxEditors.ASPxTextBox>(ASPxPopupControl1, "ASPxTextBox1");
            // The popup textbox carries the saved name back to the edit form.
            ASPxTextBox1.Text = filename;

            Response.Write("<Script language='JavaScript'>alert('上傳成功！請記得關閉附件上傳試窗喔，這樣才算上傳完成。');</Script>");

            showAlert("上傳成功！請記得關閉附件上傳試窗，這樣才算上傳完成。");

        }
        else
        {
            showAlert("請先讀取檔案。");
        }
    }

    /// <summary>
    /// Adds hover highlighting to data rows only; the previous background is kept in the page-wide
    /// script variable defcolor and restored on mouse out.
    /// </summary>
    protected void ASPxGridView1_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableRowEventArgs e)
    {
        if (e.RowType != DevExpress.Web.ASPxGridView.GridViewRowType.Data) return;
        e.Row.Attributes.Add("onmouseover", "defcolor=this.style.backgroundColor;this.style.backgroundColor='#FFBB33';");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=defcolor;");
    }

    /// <summary>
    /// Rejects an end date earlier than the start date and otherwise rebuilds the store list filter
    /// and the grid filter from the current combo and dates.
    /// </summary>
    protected void btnQUERY_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        DateTime BEGDT = deBEGDT.Date;
        DateTime ENDDT = deENDDT.Date;
        TimeSpan ts = new TimeSpan(ENDDT.Ticks - BEGDT.Ticks);

        // TimeSpan.Days truncates toward zero, so a start on the 10th with an end on the 9th gives
        // -1 and is rejected.
        if (ts.Days < 0)
        {
            // The end date is reset to the start date and the filters are left unchanged.
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }

        string tmpS_NO_STORE = mainf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (tmpS_NO_STORE.Length > 0)
        {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", tmpS_NO_STORE);
        }
        else
        {
            tmpS_NO_STORE = mainf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());

            edsPOS_storedat.Where = string.Format("it.NO_STORE <> '{0}'", tmpS_NO_STORE);
        }

        tmpS_NO_STORE = cbSTORE_NO.Text;
        string[] keyGather = tmpS_NO_STORE.Split(new Char[] { ';' });

        tmpS_NO_STORE = keyGather[0].Trim().Replace("'", "''");

        // Only the Where string is set here; this handler makes no DataBind call.
        edsPOS_POSTDOC.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'", tmpS_NO_STORE, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
    }
    /// <summary>
    /// After an insert the filters are rebuilt for the selected store, but the date range is today
    /// from 00:00:00 to 23:59:59, so the grid shows that store's rows created today. The date
    /// editors keep their values.
    /// </summary>
    protected void ASPxGridView1_RowInserted(object sender, DevExpress.Web.Data.ASPxDataInsertedEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        string tmpS_NO_STORE = mainf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (tmpS_NO_STORE.Length > 0)
        {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", tmpS_NO_STORE);
        }
        else
        {
            tmpS_NO_STORE = mainf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());

            edsPOS_storedat.Where = string.Format("it.NO_STORE <> '{0}'", tmpS_NO_STORE);
        }

        tmpS_NO_STORE = cbSTORE_NO.Text;
        string[] keyGather = tmpS_NO_STORE.Split(new Char[] { ';' });

        tmpS_NO_STORE = keyGather[0].Trim().Replace("'", "''");

        edsPOS_POSTDOC.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'", tmpS_NO_STORE, DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

    }

    /// <summary>
    /// After an update the filters are rebuilt from the selected store and the current date
    /// editors, as in the query button.
    /// </summary>
    protected void ASPxGridView1_RowUpdated(object sender, DevExpress.Web.Data.ASPxDataUpdatedEventArgs e)
    {
        mainlib.mainfunc mainf = new mainlib.mainfunc();

        string tmpS_NO_STORE = mainf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (tmpS_NO_STORE.Length > 0)
        {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", tmpS_NO_STORE);
        }
        else
        {
            tmpS_NO_STORE = mainf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());

            edsPOS_storedat.Where = string.Format("it.NO_STORE <> '{0}'", tmpS_NO_STORE);
        }

        tmpS_NO_STORE = cbSTORE_NO.Text;
        string[] keyGather = tmpS_NO_STORE.Split(new Char[] { ';' });

        tmpS_NO_STORE = keyGather[0].Trim().Replace("'", "''");

        edsPOS_POSTDOC.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'", tmpS_NO_STORE, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));

    }
}
