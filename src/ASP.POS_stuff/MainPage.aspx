<%-- Sign-in stand-in, not the back office's real sign-in: a user id found in dbo.SYS_USERDAT signs in,
     with no password, and opens the notices page. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void btnLOGIN_Click(object sender, EventArgs e)
    {
        SqlDataSource1.SelectParameters["USER_ID"].DefaultValue = tbUSER_ID.Text.Trim();
        System.Data.DataView dv = (System.Data.DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
        if (dv.Count == 0)
        {
            labMESG.Text = "查無此使用者";
            return;
        }
        Session["LoginUserId"] = tbUSER_ID.Text.Trim();
        Session["LoginUserName"] = dv[0]["USER_NAME"].ToString();
        Response.Redirect("ECR_PostDoc.aspx?Sel=ECR_PostDoc");
    }
</script>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>登入</title></head>
<body>
<form id="form1" runat="server">
    使用者代號 <asp:TextBox ID="tbUSER_ID" runat="server" />
    <asp:Button ID="btnLOGIN" runat="server" Text="登入" OnClick="btnLOGIN_Click" />
    <asp:Label ID="labMESG" runat="server" />
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:POS %>" ProviderName="<%$ ConnectionStrings:POS.ProviderName %>"
        SelectCommand="select USER_NAME from dbo.SYS_USERDAT where USER_ID = @USER_ID">
        <SelectParameters><asp:Parameter Name="USER_ID" /></SelectParameters>
    </asp:SqlDataSource>
</form>
</body>
</html>
