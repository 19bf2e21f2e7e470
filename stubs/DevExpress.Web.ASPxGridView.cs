// Stand-in for DevExpress' ASPxGridView and its event arguments; not DevExpress code.
// A plain grid written from what ECR_PostDoc and its markup use: it binds to its DataSourceID and
// renders a table of the rows, edits a row in a form below it (its columns' edit templates or text editors),
// saves it through the data source, shows a row's detail and filters rows by a column's header.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.Data;

namespace DevExpress.Web.ASPxGridView
{
    public enum GridViewRowType { Data, EditForm, Detail }

    public class GridViewColumn
    {
        public string Caption { get; set; }
    }

    public class GridColumnEditFormSettings
    {
        /// <summary>
        /// Nothing here reads this, so every column still gets an editor in the edit form.
        /// DevExpress leaves a column out of the edit form when this is False.
        /// </summary>
        public DefaultBoolean Visible { get; set; }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        private readonly GridColumnEditFormSettings editFormSettings = new GridColumnEditFormSettings();

        public string FieldName { get; set; }

        public GridColumnEditFormSettings EditFormSettings
        {
            get { return editFormSettings; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer), BindingDirection.TwoWay)]
        public ITemplate EditItemTemplate { get; set; }
    }

    public class GridViewColumnCollection : List<GridViewColumn>
    {
        public GridViewColumn this[string fieldName]
        {
            get { return Find(column => ((GridViewDataColumn)column).FieldName == fieldName); }
        }
    }

    public class GridViewTemplates
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DetailRow { get; set; }
    }

    public class GridViewDetailRows
    {
        private readonly ASPxGridView grid;

        public GridViewDetailRows(ASPxGridView grid)
        {
            this.grid = grid;
        }

        public void CollapseAllRows()
        {
            grid.DetailIndex = -1;
        }
    }

    // Holds a template's controls for one row; Eval and Bind read its DataItem.
    public class GridViewTemplateContainer : Control, IDataItemContainer, INamingContainer
    {
        public GridViewTemplateContainer(object dataItem, int visibleIndex)
        {
            DataItem = dataItem;
            DataItemIndex = visibleIndex;
        }

        /// <summary>
        /// DevExpress's template containers also expose VisibleIndex and KeyValue. This one offers
        /// only the data item and its index.
        /// </summary>
        public object DataItem { get; private set; }
        public int DataItemIndex { get; private set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : DataBoundControl, INamingContainer, IPostBackEventHandler
    {
        private const int NotEditing = -2, NewRow = -1;
        private readonly GridViewColumnCollection columns = new GridViewColumnCollection();
        private readonly GridViewTemplates templates = new GridViewTemplates();
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> headerFilters = new Dictionary<string, List<KeyValuePair<string, string>>>();
        private readonly Dictionary<GridViewColumn, Label> errorLabels = new Dictionary<GridViewColumn, Label>();
        private Label rowErrorLabel;
        private DataView rows;
        private bool expanding;

        public event EventHandler<ASPxGridViewEditorEventArgs> CellEditorInitialize;
        public event EventHandler<ASPxDataInitNewRowEventArgs> InitNewRow;
        public event EventHandler<ASPxDataInsertingEventArgs> RowInserting;
        public event EventHandler<ASPxDataInsertedEventArgs> RowInserted;
        public event EventHandler<ASPxDataUpdatingEventArgs> RowUpdating;
        public event EventHandler<ASPxDataUpdatedEventArgs> RowUpdated;
        public event EventHandler<ASPxDataValidationEventArgs> RowValidating;
        public event EventHandler<ASPxStartRowEditingEventArgs> StartRowEditing;
        public event EventHandler<ASPxGridViewDetailRowEventArgs> DetailRowExpandedChanged;
        public event EventHandler<ASPxGridViewTableDataCellEventArgs> HtmlDataCellPrepared;
        public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowCreated;
        public event EventHandler<ASPxGridViewCommandButtonEventArgs> CommandButtonInitialize;
        public event EventHandler<ASPxGridViewHeaderFilterEventArgs> HeaderFilterFillItems;

        public string KeyFieldName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns
        {
            get { return columns; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates
        {
            get { return templates; }
        }

        public GridViewDetailRows DetailRows
        {
            get { return new GridViewDetailRows(this); }
        }

        public int FocusedRowIndex
        {
            get { return (int?)ViewState["FocusedRowIndex"] ?? -1; }
            set { ViewState["FocusedRowIndex"] = value; }
        }

        public bool IsNewRowEditing
        {
            get { return EditingIndex == NewRow; }
        }

        /// <summary>
        /// Holds at most one expanded detail row, and it is not kept in view state, so it resets on
        /// every request. DevExpress can expand several rows and remembers them between requests.
        /// </summary>
        internal int DetailIndex { get; set; } = -1;

        private int EditingIndex
        {
            get { return (int?)ViewState["EditingIndex"] ?? NotEditing; }
            set { ViewState["EditingIndex"] = value; }
        }

        // The new row's values, from InitNewRow, while it is edited.
        private Hashtable NewRowValues
        {
            get { return (Hashtable)ViewState["NewRowValues"]; }
            set { ViewState["NewRowValues"] = value; }
        }

        // Each filtered column's query, in DataView.RowFilter's syntax.
        private Hashtable Filters
        {
            get { return (Hashtable)ViewState["Filters"] ?? new Hashtable(); }
            set { ViewState["Filters"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        public object GetRowValues(int visibleIndex, params string[] fieldNames)
        {
            if (rows == null || visibleIndex < 0 || visibleIndex >= rows.Count)
                return null;
            object[] values = Array.ConvertAll(fieldNames, fieldName => rows[visibleIndex][fieldName]);
            return values.Length == 1 ? values[0] : values;
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
        {
            return FindInContainer("row" + visibleIndex + "_" + column.FieldName, id);
        }

        public Control FindEditRowCellTemplateControl(GridViewDataColumn column, string id)
        {
            return FindInContainer("edit_" + column.FieldName, id);
        }

        private Control FindInContainer(string containerId, string id)
        {
            Control container = FindControl(containerId);
            return container == null ? null : container.FindControl(id);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] command = eventArgument.Split(':');
            int index = command.Length > 1 ? int.Parse(command[command.Length - 1]) : -1;
            switch (command[0])
            {
                case "new":
                    NewRowValues = null;
                    EditingIndex = NewRow;
                    break;
                case "edit":
                    FocusedRowIndex = index;
                    StartRowEditing?.Invoke(this, new ASPxStartRowEditingEventArgs());
                    EditingIndex = index;
                    break;
                case "update":
                    if (!Save())
                        return;
                    EditingIndex = NotEditing;
                    break;
                case "cancel":
                    EditingIndex = NotEditing;
                    break;
                case "expand":
                    DetailIndex = index;
                    expanding = true;
                    break;
                case "filter":
                    Hashtable filters = Filters;
                    filters.Remove(command[1]);
                    if (index >= 0)
                        filters[command[1]] = headerFilters[command[1]][index].Value;
                    Filters = filters;
                    break;
            }
            RequiresDataBinding = true;
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            rows = (DataView)data;
            rows.RowFilter = string.Join(" and ", Filters.Values.Cast<string>());
            Controls.Clear();
            headerFilters.Clear();
            Table table = new Table { EnableViewState = false };
            Controls.Add(table);
            table.Rows.Add(CreateHeaderRow());
            if (IsNewRowEditing)
                CreateEditForm(table, NewRow);
            List<ASPxGridViewTableDataCellEventArgs> cells = new List<ASPxGridViewTableDataCellEventArgs>();
            for (int i = 0; i < rows.Count; i++)
            {
                CreateDataRow(table, i, cells);
                if (i == EditingIndex)
                    CreateEditForm(table, i);
                if (i == DetailIndex)
                    CreateDetailRow(table, i);
            }
            foreach (ASPxGridViewTableDataCellEventArgs cell in cells)
                HtmlDataCellPrepared?.Invoke(this, cell);
            if (expanding)
                DetailRowExpandedChanged?.Invoke(this, new ASPxGridViewDetailRowEventArgs(DetailIndex));
            expanding = false;
        }

        private TableRow CreateHeaderRow()
        {
            TableRow row = new TableHeaderRow();
            row.Cells.Add(CreateCell(CreateCommand("新增", "new")));
            Hashtable filters = Filters;
            // Every column is cast to GridViewDataColumn here, so any other kind of column, such
            // as DevExpress's command columns, would throw InvalidCastException.
            foreach (GridViewDataColumn column in Columns)
            {
                TableCell cell = new TableHeaderCell { Text = HttpUtility.HtmlEncode(column.Caption ?? column.FieldName) };
                row.Cells.Add(cell);
                ASPxGridViewHeaderFilterEventArgs e = new ASPxGridViewHeaderFilterEventArgs(column);
                HeaderFilterFillItems?.Invoke(this, e);
                if (e.Values.Count == 0)
                    continue;
                headerFilters[column.FieldName] = e.Values;
                string options = "<option value=\"-1\"></option>";
                for (int i = 0; i < e.Values.Count; i++)
                    options += string.Format("<option value=\"{0}\"{1}>{2}</option>", i, e.Values[i].Value == (string)filters[column.FieldName] ? " selected" : "", HttpUtility.HtmlEncode(e.Values[i].Key));
                cell.Text += string.Format("<br /><select onchange=\"__doPostBack('{0}','filter:{1}:'+this.value)\">{2}</select>", UniqueID, column.FieldName, options);
            }
            return row;
        }

        private void CreateDataRow(Table table, int index, List<ASPxGridViewTableDataCellEventArgs> cells)
        {
            TableRow row = new TableRow();
            table.Rows.Add(row);
            TableCell commands = CreateCell(CreateCommand("編輯", "edit:" + index));
            if (Templates.DetailRow != null)
                commands.Controls.AddAt(0, CreateCommand(index == DetailIndex ? "[-]" : "[+]", (index == DetailIndex ? "collapse:" : "expand:") + index));
            row.Cells.Add(commands);
            foreach (GridViewDataColumn column in Columns)
            {
                TableCell cell = new TableCell();
                row.Cells.Add(cell);
                object value = rows[index][column.FieldName];
                if (column.DataItemTemplate != null)
                    CreateTemplate(column.DataItemTemplate, cell, "row" + index + "_" + column.FieldName, rows[index], index);
                else
                    cell.Text = HttpUtility.HtmlEncode(Convert.ToString(value));
                cells.Add(new ASPxGridViewTableDataCellEventArgs(column, index, value));
            }
            HtmlRowCreated?.Invoke(this, new ASPxGridViewTableRowEventArgs(GridViewRowType.Data, row));
        }

        private void CreateDetailRow(Table table, int index)
        {
            TableRow row = new TableRow();
            table.Rows.Add(row);
            TableCell cell = new TableCell { ColumnSpan = Columns.Count + 1 };
            row.Cells.Add(cell);
            CreateTemplate(Templates.DetailRow, cell, "detail", rows[index], index);
            HtmlRowCreated?.Invoke(this, new ASPxGridViewTableRowEventArgs(GridViewRowType.Detail, row));
        }

        // The form below the edited row (or above the rows for a new one): each column's edit
        // template, bound to the row, or else a text editor holding its value.
        private void CreateEditForm(Table table, int index)
        {
            DataRowView item = index == NewRow ? CreateNewRowItem() : rows[index];
            TableRow row = new TableRow();
            table.Rows.Add(row);
            TableCell form = new TableCell { ColumnSpan = Columns.Count + 1 };
            row.Cells.Add(form);
            Dictionary<GridViewDataColumn, ASPxTextBox> editors = new Dictionary<GridViewDataColumn, ASPxTextBox>();
            errorLabels.Clear();
            foreach (GridViewDataColumn column in Columns)
            {
                form.Controls.Add(new LiteralControl("<div>" + HttpUtility.HtmlEncode(column.Caption ?? column.FieldName) + " "));
                if (column.EditItemTemplate != null)
                    CreateTemplate(column.EditItemTemplate, form, "edit_" + column.FieldName, item, index);
                else
                {
                    ASPxTextBox editor = new ASPxTextBox { ID = "edit_" + column.FieldName, Text = Convert.ToString(item[column.FieldName]) };
                    form.Controls.Add(editor);
                    editors[column] = editor;
                }
                errorLabels[column] = new Label { ForeColor = System.Drawing.Color.Red };
                form.Controls.Add(errorLabels[column]);
                form.Controls.Add(new LiteralControl("</div>"));
            }
            rowErrorLabel = new Label { ForeColor = System.Drawing.Color.Red };
            form.Controls.Add(rowErrorLabel);
            form.Controls.Add(new LiteralControl("<div>"));
            form.Controls.Add(CreateCommand("更新", "update"));
            form.Controls.Add(new LiteralControl(" "));
            form.Controls.Add(CreateCommand("取消", "cancel"));
            form.Controls.Add(new LiteralControl("</div>"));
            if (index == NewRow && NewRowValues == null)
            {
                ASPxDataInitNewRowEventArgs e = new ASPxDataInitNewRowEventArgs();
                InitNewRow?.Invoke(this, e);
                NewRowValues = new Hashtable(e.NewValues);
                foreach (KeyValuePair<GridViewDataColumn, ASPxTextBox> editor in editors)
                    if (e.NewValues.Contains(editor.Key.FieldName))
                        editor.Value.Text = Convert.ToString(e.NewValues[editor.Key.FieldName]);
            }
            foreach (KeyValuePair<GridViewDataColumn, ASPxTextBox> editor in editors)
                CellEditorInitialize?.Invoke(this, new ASPxGridViewEditorEventArgs(editor.Key, editor.Value));
            HtmlRowCreated?.Invoke(this, new ASPxGridViewTableRowEventArgs(GridViewRowType.EditForm, row));
        }

        private DataRowView CreateNewRowItem()
        {
            DataTable table = rows.Table.Clone();
            DataRow row = table.Rows.Add();
            if (NewRowValues != null)
                foreach (DictionaryEntry value in NewRowValues)
                    row[(string)value.Key] = value.Value;
            return table.DefaultView[0];
        }

        private void CreateTemplate(ITemplate template, Control parent, string id, object dataItem, int index)
        {
            GridViewTemplateContainer container = new GridViewTemplateContainer(dataItem, index) { ID = id };
            template.InstantiateIn(container);
            parent.Controls.Add(container);
            container.DataBind();
        }

        private TableCell CreateCell(Control control)
        {
            TableCell cell = new TableCell();
            cell.Controls.Add(control);
            return cell;
        }

        private HyperLink CreateCommand(string text, string command)
        {
            // The arguments are empty, so a handler can't hide or change the button as it can in
            // DevExpress.
            CommandButtonInitialize?.Invoke(this, new ASPxGridViewCommandButtonEventArgs());
            return new HyperLink { Text = text, NavigateUrl = Page.ClientScript.GetPostBackClientHyperlink(this, command) };
        }

        // Update: the editors' and the bound templates' values, checked by RowValidating, then saved
        // through the data source. False when the check fails; its errors are shown in the form.
        private bool Save()
        {
            OrderedDictionary values = new OrderedDictionary();
            foreach (GridViewDataColumn column in Columns)
            {
                Control control = FindControl("edit_" + column.FieldName);
                IBindableTemplate template = column.EditItemTemplate as IBindableTemplate;
                if (control is ASPxTextBox)
                    values[column.FieldName] = ((ASPxTextBox)control).Text;
                else if (template != null)
                    foreach (DictionaryEntry value in template.ExtractValues(control))
                        values[value.Key] = value.Value;
            }
            ASPxDataValidationEventArgs validation = new ASPxDataValidationEventArgs(values);
            RowValidating?.Invoke(this, validation);
            if (validation.Errors.Count > 0 || !string.IsNullOrEmpty(validation.RowError))
            {
                foreach (KeyValuePair<GridViewColumn, string> error in validation.Errors)
                    errorLabels[error.Key].Text = HttpUtility.HtmlEncode(error.Value);
                rowErrorLabel.Text = HttpUtility.HtmlEncode(validation.RowError);
                return false;
            }
            if (IsNewRowEditing)
            {
                RowInserting?.Invoke(this, new ASPxDataInsertingEventArgs(values));
                GetData().Insert(values, (affected, exception) => false);
                RowInserted?.Invoke(this, new ASPxDataInsertedEventArgs());
            }
            else
            {
                RowUpdating?.Invoke(this, new ASPxDataUpdatingEventArgs(values));
                OrderedDictionary keys = new OrderedDictionary { { KeyFieldName, rows[EditingIndex][KeyFieldName] } };
                GetData().Update(keys, values, null, (affected, exception) => false);
                RowUpdated?.Invoke(this, new ASPxDataUpdatedEventArgs());
            }
            return true;
        }
    }

    public class ASPxGridViewEditorEventArgs : EventArgs
    {
        public ASPxGridViewEditorEventArgs(GridViewDataColumn column, ASPxTextBox editor)
        {
            Column = column;
            Editor = editor;
        }

        public GridViewDataColumn Column { get; private set; }
        public ASPxTextBox Editor { get; private set; }
    }

    /// <summary>
    /// Has no Expanded property and is raised only when a row expands. DevExpress raises it for
    /// collapses as well.
    /// </summary>
    public class ASPxGridViewDetailRowEventArgs : EventArgs
    {
        public ASPxGridViewDetailRowEventArgs(int visibleIndex)
        {
            VisibleIndex = visibleIndex;
        }

        public int VisibleIndex { get; private set; }
    }

    /// <summary>
    /// Has no Cell property, so a handler can read the value but can't style the cell. DevExpress's
    /// arguments carry the table cell.
    /// </summary>
    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        public ASPxGridViewTableDataCellEventArgs(GridViewDataColumn dataColumn, int visibleIndex, object cellValue)
        {
            DataColumn = dataColumn;
            VisibleIndex = visibleIndex;
            CellValue = cellValue;
        }

        public GridViewDataColumn DataColumn { get; private set; }
        public int VisibleIndex { get; private set; }
        public object CellValue { get; private set; }
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        public ASPxGridViewTableRowEventArgs(GridViewRowType rowType, TableRow row)
        {
            RowType = rowType;
            Row = row;
        }

        public GridViewRowType RowType { get; private set; }
        public TableRow Row { get; private set; }
    }

    public class ASPxGridViewCommandButtonEventArgs : EventArgs { }

    // The handler's values for a column's header filter: each one's text and its query.
    public class ASPxGridViewHeaderFilterEventArgs : EventArgs
    {
        public ASPxGridViewHeaderFilterEventArgs(GridViewDataColumn column)
        {
            Column = column;
            Values = new List<KeyValuePair<string, string>>();
        }

        public GridViewDataColumn Column { get; private set; }
        public List<KeyValuePair<string, string>> Values { get; private set; }

        public void AddValue(string displayText, string value, string query)
        {
            // The value argument is dropped and only the display text and the query are kept,
            // whereas DevExpress keeps all three.
            Values.Add(new KeyValuePair<string, string>(displayText, query));
        }
    }
}

namespace DevExpress.Web.Data
{
    public class ASPxDataInitNewRowEventArgs : EventArgs
    {
        public ASPxDataInitNewRowEventArgs()
        {
            NewValues = new OrderedDictionary();
        }

        public OrderedDictionary NewValues { get; private set; }
    }

    /// <summary>
    /// Carries no Keys, OldValues or Cancel, unlike DevExpress's arguments. A handler can change
    /// NewValues but can't stop the save.
    /// </summary>
    public class ASPxDataBaseUpdatingEventArgs : EventArgs
    {
        public ASPxDataBaseUpdatingEventArgs(OrderedDictionary newValues)
        {
            NewValues = newValues;
        }

        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxDataInsertingEventArgs : ASPxDataBaseUpdatingEventArgs
    {
        public ASPxDataInsertingEventArgs(OrderedDictionary newValues) : base(newValues) { }
    }

    public class ASPxDataUpdatingEventArgs : ASPxDataBaseUpdatingEventArgs
    {
        public ASPxDataUpdatingEventArgs(OrderedDictionary newValues) : base(newValues) { }
    }

    public class ASPxDataValidationEventArgs : ASPxDataBaseUpdatingEventArgs
    {
        public ASPxDataValidationEventArgs(OrderedDictionary newValues) : base(newValues)
        {
            Errors = new Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string>();
        }

        public Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> Errors { get; private set; }
        public string RowError { get; set; }
    }

    /// <summary>
    /// Empty, unlike DevExpress's arguments, which report AffectedRecords and any Exception.
    /// </summary>
    public class ASPxDataInsertedEventArgs : EventArgs { }

    public class ASPxDataUpdatedEventArgs : EventArgs { }

    /// <summary>
    /// Empty, unlike DevExpress's arguments, which carry the edited row's key and a Cancel flag.
    /// </summary>
    public class ASPxStartRowEditingEventArgs : EventArgs { }
}
