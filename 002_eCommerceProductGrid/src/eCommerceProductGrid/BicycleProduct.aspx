<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BicycleProduct.aspx.cs" Inherits="BicycleProduct" %>
<%@ Register Src="~/UserControls/ProductDetails.ascx" TagPrefix="uc" TagName="ProductDetails" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Bicycle</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:ProductDetails ID="ProductDetails" runat="server" />
    </form>
</body>
</html>
