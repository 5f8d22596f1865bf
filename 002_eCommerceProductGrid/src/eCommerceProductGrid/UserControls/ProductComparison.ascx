<%@ Control Language="C#" AutoEventWireup="true" Inherits="eCommerceProductGrid.UserControls.ProductComparison" %>
<asp:ObjectDataSource ID="sourceBicycles" runat="server" TypeName="eCommereProductGrid.Domain.CompareBicycleProductsDB"
    SelectMethod="CompareBicycleDetails" SelectCountMethod="CountBicycles" EnablePaging="true">
    <SelectParameters>
        <asp:QueryStringParameter Name="QueryValues" QueryStringField="ID" Type="String" />
    </SelectParameters>
</asp:ObjectDataSource>
<asp:ListView ID="ListView" runat="server" DataSourceID="sourceBicycles" ItemPlaceholderID="itemPlaceholder">
    <LayoutTemplate>
        <table border="1"><tr><td id="itemPlaceholder" runat="server"></td></tr></table>
    </LayoutTemplate>
    <ItemTemplate>
        <td>
            <img src='<%# ResolveUrl("~/GridImages/" + Eval("ProductPageImageName")) %>' alt="" />
            <h3><%# Eval("LinkTitle") %></h3>
            <p><%# Eval("BrandName") %> <%# Eval("ModelName") %>, <%# Eval("Color") %>, <%# Eval("Weight", "{0:0.0} lb") %></p>
            <p>Price <%# Eval("ListPrice", "{0:C}") %>, MSRP <%# Eval("MSRP", "{0:C}") %>, you save <%# Eval("Savings", "{0:C}") %></p>
            <asp:ImageButton ID="DisplayButton" runat="server" ImageUrl="~/Images/view.png" AlternateText="View" ToolTip="View"
                CommandName="DISPLAY" CommandArgument='<%# Eval("ProductID") %>' OnCommand="ImageButton_Command" />
            <asp:ImageButton ID="RemoveButton" runat="server" ImageUrl="~/Images/remove.png" AlternateText="Remove" ToolTip="Remove"
                CommandName="REMOVE" CommandArgument='<%# Eval("ProductID") %>' OnCommand="ImageButton_Command" />
        </td>
    </ItemTemplate>
</asp:ListView>
<asp:DataPager ID="ComparisonPager" runat="server" PagedControlID="ListView" PageSize="20" />
