<%@ Page Language="C#" Inherits="ECR_PostDoc" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>公告事項</title>
    <script>
        function showUpload() {
            document.getElementById('ASPxPopupControl1').style.display = 'block';
            document.getElementById('ASPxPopupControl1_shown').value = '1';
        }
        // Closing the upload window puts the uploaded file's name into the first empty attachment box.
        function closeUpload() {
            var name = document.getElementById('ASPxTextBox1').value;
            for (var n = 1; name && n <= 5; n++) {
                var box = document.querySelector('[id$="tbFILES' + n + '"]');
                if (box && box.value == '') { box.value = name; break; }
            }
            document.getElementById('ASPxPopupControl1').style.display = 'none';
            document.getElementById('ASPxPopupControl1_shown').value = '0';
        }
    </script>
</head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    門市 <dx:ASPxComboBox ID="cbSTORE_NO" runat="server" DataSourceID="edsPOS_storedat" DataTextField="NM_STORE" DataValueField="NO_STORE" />
    日期起 <dx:ASPxDateEdit ID="deBEGDT" runat="server" />
    日期迄 <dx:ASPxDateEdit ID="deENDDT" runat="server" />
    <dx:ASPxButton ID="btnQUERY" runat="server" Text="查詢" OnClick="btnQUERY_Click" />

    <dx:ASPxGridView ID="ASPxGridView1" runat="server" DataSourceID="edsPOS_POSTDOC" KeyFieldName="UID"
        OnCellEditorInitialize="ASPxGridView1_CellEditorInitialize" OnInitNewRow="ASPxGridView1_InitNewRow"
        OnRowInserting="ASPxGridView1_RowInserting" OnRowInserted="ASPxGridView1_RowInserted"
        OnRowUpdating="ASPxGridView1_RowUpdating" OnRowUpdated="ASPxGridView1_RowUpdated"
        OnRowValidating="ASPxGridView1_RowValidating" OnStartRowEditing="ASPxGridView1_StartRowEditing"
        OnDetailRowExpandedChanged="ASPxGridView1_DetailRowExpandedChanged" OnHtmlDataCellPrepared="ASPxGridView1_HtmlDataCellPrepared"
        OnHtmlRowCreated="ASPxGridView1_HtmlRowCreated" OnCommandButtonInitialize="ASPxGridView1_CommandButtonInitialize"
        OnHeaderFilterFillItems="ASPxGridView1_HeaderFilterFillItems">
        <Columns>
            <dx:GridViewDataColumn FieldName="UID" Caption="編號" />
            <dx:GridViewDataColumn FieldName="NO_STORE" Caption="門市">
                <DataItemTemplate><dx:ASPxLabel ID="labNO_STORE" runat="server" /></DataItemTemplate>
                <EditItemTemplate>
                    <dx:ASPxComboBox ID="cbNO_STORE" runat="server" DataSourceID="edsPOS_storedat" DataTextField="NM_STORE" DataValueField="NO_STORE" Value='<%# Bind("NO_STORE") %>' />
                </EditItemTemplate>
            </dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="SUBJECT" Caption="主旨" />
            <dx:GridViewDataColumn FieldName="MESGLEVEL" Caption="等級">
                <DataItemTemplate><dx:ASPxLabel ID="labMESGLEVEL" runat="server" /></DataItemTemplate>
                <EditItemTemplate>
                    <dx:ASPxComboBox ID="cbMESGLEVEL" runat="server" Value='<%# Bind("MESGLEVEL") %>'>
                        <asp:ListItem Value="L" Text="一般" />
                        <asp:ListItem Value="H" Text="重要" />
                    </dx:ASPxComboBox>
                </EditItemTemplate>
            </dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="MESGTIME" Caption="保留天數" />
            <dx:GridViewDataColumn FieldName="DESCRIPTIONHTML" Caption="內容">
                <DataItemTemplate><dx:ASPxLabel ID="labDESCRIPTIONHTML" runat="server" /></DataItemTemplate>
                <EditItemTemplate><dx:ASPxMemo ID="ASPxMemo1" runat="server" Text='<%# Bind("DESCRIPTIONHTML") %>' /></EditItemTemplate>
            </dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="FILES" Caption="附件">
                <DataItemTemplate><dx:ASPxLabel ID="labFILES" runat="server" /></DataItemTemplate>
                <EditItemTemplate>
                    <asp:Panel ID="pnlFILES" runat="server">
                        <dx:ASPxTextBox ID="tbFILES1" runat="server" Text='<%# GetFiles("tbFILES1") %>' />
                        <dx:ASPxTextBox ID="tbFILES2" runat="server" Text='<%# GetFiles("tbFILES2") %>' />
                        <dx:ASPxTextBox ID="tbFILES3" runat="server" Text='<%# GetFiles("tbFILES3") %>' />
                        <dx:ASPxTextBox ID="tbFILES4" runat="server" Text='<%# GetFiles("tbFILES4") %>' />
                        <dx:ASPxTextBox ID="tbFILES5" runat="server" Text='<%# GetFiles("tbFILES5") %>' />
                    </asp:Panel>
                    <input type="button" value="上傳附件" onclick="showUpload()" />
                </EditItemTemplate>
            </dx:GridViewDataColumn>
            <dx:GridViewDataColumn FieldName="CREATE_ID" Caption="建立者" />
            <dx:GridViewDataColumn FieldName="CREATE_DT" Caption="建立時間" />
        </Columns>
        <Templates>
            <DetailRow>
                <dx:ASPxMemo ID="ASPxMemo2" runat="server" ReadOnly="true" />
                <dx:ASPxPanel ID="expandFILES" runat="server" />
                <dx:ASPxLabel ID="expandMesg" runat="server" Text="沒有附件" />
            </DetailRow>
        </Templates>
    </dx:ASPxGridView>

    <dx:ASPxPopupControl ID="ASPxPopupControl1" runat="server" style="position:fixed; top:30%; left:30%; background:#fff; border:1px solid #888; padding:1em;">
        <asp:FileUpload ID="FileUpload1" runat="server" />
        <dx:ASPxButton ID="btnFileUpload" runat="server" Text="上傳" OnClick="btnFileUpload_Click" />
        <dx:ASPxTextBox ID="ASPxTextBox1" runat="server" ReadOnly="true" />
        <input type="button" value="關閉" onclick="closeUpload()" />
    </dx:ASPxPopupControl>

    <asp:EntityDataSource ID="edsPOS_POSTDOC" runat="server" ConnectionString="name=POS" EntitySetName="POS_POSTDOC" OrderBy="it.CREATE_DT desc" />
    <asp:EntityDataSource ID="edsPOS_storedat" runat="server" ConnectionString="name=POS" EntitySetName="POS_storedat" OrderBy="it.NO_STORE" />
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:POS %>" ProviderName="<%$ ConnectionStrings:POS.ProviderName %>" />
</form>
</body>
</html>
