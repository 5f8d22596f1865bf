<%@ Page Language="C#" %>
<%@ Register Src="~/UserControls/ProductGrid.ascx" TagPrefix="uc" TagName="ProductGrid" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Bicycles</title>
    <script type="text/javascript" src="Scripts/ProductGrid.js"></script>
    <style type="text/css">.hidden { display: none; } .error { color: red; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <uc:ProductGrid ID="ProductGrid" runat="server" />
    </form>
</body>
</html>
