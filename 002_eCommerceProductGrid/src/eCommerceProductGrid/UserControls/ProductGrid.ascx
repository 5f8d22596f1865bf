<%@ Control Language="C#" AutoEventWireup="true" Inherits="eCommerceProductGrid.UserControls.ProductGrid" %>
<input type="hidden" id="compareItems" name="compareItems" runat="server" clientidmode="Static" />
Products per page:
<asp:DropDownList ID="GridPageNumberList" runat="server" AutoPostBack="true"
    OnSelectedIndexChanged="GridPageNumberList_SelectedIndexChanged">
    <asp:ListItem>5</asp:ListItem>
    <asp:ListItem>10</asp:ListItem>
    <asp:ListItem>20</asp:ListItem>
</asp:DropDownList>
<asp:Button ID="btnCompare" runat="server" Text="Compare" />
<asp:Label ID="ComparisonError" runat="server" ClientIDMode="Static" CssClass="error hidden" OnLoad="ComparisonError_Load"
    Text="Tick at least two products to compare them." />
<asp:ObjectDataSource ID="SourceBicycles" runat="server" TypeName="eCommereProductGrid.Domain.BicycleProductDB"
    SelectMethod="GetBicycleGridDetails" SelectCountMethod="CountBicycles" EnablePaging="true"
    SortParameterName="SortExpression" />
<asp:GridView ID="gridBicycles" runat="server" DataSourceID="SourceBicycles" AutoGenerateColumns="false"
    AllowPaging="true" AllowSorting="true" PageSize="5" OnDataBound="GridBicycles_DataBound"
    OnRowDataBound="GridBicycles_RowDataBound" OnPageIndexChanging="GridBicycles_PageIndexChanging">
    <Columns>
        <asp:BoundField DataField="ProductID" HeaderStyle-CssClass="hidden" />
        <asp:ImageField DataImageUrlField="GridPageImageName" DataImageUrlFormatString="~/GridImages/{0}" />
        <asp:TemplateField HeaderText="Product" SortExpression="LinkTitle">
            <ItemTemplate>
                <input type="checkbox" id="checkBox" runat="server" value='<%# Eval("ProductID") %>' />
                <asp:HyperLink ID="titleLink" runat="server" Text='<%# Eval("LinkTitle") %>'
                    NavigateUrl='<%# "~/" + Eval("ProductGridLinkPage") + "?ProductID=" + Eval("ProductID") %>' />
                <div id="collapsedDiv" runat="server"><asp:Label ID="summaryCollapsed" runat="server" Text='<%# Eval("Summary") %>' /></div>
                <div id="expandedDiv" runat="server" style="display: none"><asp:Label ID="summaryExpanded" runat="server" Text='<%# Eval("Summary") %>' /></div>
                <span id="genericControl" runat="server"></span>
            </ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="BrandName" HeaderText="Brand" SortExpression="BrandName" />
        <asp:BoundField DataField="ModelName" HeaderText="Model" SortExpression="ModelName" />
        <asp:BoundField DataField="Color" HeaderText="Colour" SortExpression="Color" />
        <asp:BoundField DataField="Weight" HeaderText="Weight" SortExpression="Weight" DataFormatString="{0:0.0} lb" />
        <asp:BoundField DataField="ListPrice" HeaderText="Price" SortExpression="ListPrice" DataFormatString="{0:C}" />
        <asp:BoundField DataField="MSRP" HeaderText="MSRP" SortExpression="MSRP" DataFormatString="{0:C}" />
        <asp:BoundField DataField="Savings" HeaderText="You save" SortExpression="Savings" DataFormatString="{0:C}" />
        <asp:BoundField DataField="PercentSaved" HeaderText="Saved" SortExpression="PercentSaved" DataFormatString="{0}%" />
    </Columns>
</asp:GridView>
<asp:Label ID="PageResultsLabel" runat="server" />
