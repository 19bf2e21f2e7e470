// Stand-ins for DevExpress' ASP.NET editors, panel, popup and page control; not DevExpress code.
// Plain Web Forms controls with only the members that ECR_PostDoc and its markup use.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxButton : Button { }

    public class ASPxTextBox : TextBox { }

    public class ASPxLabel : Label { }

    public class ASPxMemo : TextBox
    {
        public ASPxMemo()
        {
            TextMode = TextBoxMode.MultiLine;
        }

        // Only the newline that browsers drop comes before the text: Mono's TextBox indents it.
        protected override void Render(HtmlTextWriter writer)
        {
            AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
            writer.Write("\n" + HttpUtility.HtmlEncode(Text));
            writer.RenderEndTag();
        }
    }

    public class ASPxHyperLink : HyperLink
    {
        /// <summary>
        /// Stored but never used here; DevExpress appends it to the control's CSS class names.
        /// </summary>
        public string CssPostfix { get; set; }
    }

    // Its Text and its Date are the date shown, written yyyy-MM-dd; an empty box's Date is DateTime.MinValue.
    public class ASPxDateEdit : TextBox
    {
        public DateTime Date
        {
            get { return Text.Length == 0 ? DateTime.MinValue : DateTime.Parse(Text); }
            set { Text = value.ToString("yyyy-MM-dd"); }
        }
    }

    // A drop-down list whose Text is its selected value. Its Value, which Bind sets before the items
    // are bound, selects the item of that value, or none; binding again keeps the selection.
    public class ASPxComboBox : DropDownList
    {
        private string value;

        public object Value
        {
            get { return SelectedItem == null ? null : SelectedItem.Value; }
            set
            {
                this.value = Convert.ToString(value);
                ClearSelection();
                ListItem item = Items.FindByValue(this.value);
                if (item != null)
                    item.Selected = true;
            }
        }

        // A disabled list is shown disabled, so that its value is not posted.
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!IsEnabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            base.AddAttributesToRender(writer);
        }

        protected override void PerformDataBinding(IEnumerable dataSource)
        {
            string selected = SelectedItem == null ? value : SelectedItem.Value;
            base.PerformDataBinding(dataSource);
            if (selected != null)
                Value = selected;
        }
    }
}

namespace DevExpress.Web.ASPxPanel
{
    public class ASPxPanel : Panel { }
}

namespace DevExpress.Web.ASPxTabControl
{
    /// <summary>
    /// Has no tab pages here, unlike DevExpress's page control, which holds its TabPages and
    /// renders them as tabs.
    /// </summary>
    public class ASPxPageControl : WebControl { }
}

namespace DevExpress.Web.ASPxPopupControl
{
    // A box over the page, hidden until a script in the markup shows it; whether it is shown is posted
    // back in its hidden field, so it stays open across a postback made from inside it.
    public class ASPxPopupControl : Panel, IPostBackDataHandler
    {
        private bool shown;

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            shown = postCollection[postDataKey] == "1";
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" id=\"{0}_shown\" name=\"{1}\" value=\"{2}\" />", ClientID, UniqueID, shown ? 1 : 0);
            base.RenderContents(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            Style["display"] = shown ? "block" : "none";
            base.Render(writer);
        }
    }
}
