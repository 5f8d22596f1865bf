<%@ Page Language="C#" %>
<%@ Register Src="~/UserControls/ProductComparison.ascx" TagPrefix="uc" TagName="ProductComparison" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Compare bicycles</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:ProductComparison ID="ProductComparison" runat="server" />
    </form>
</body>
</html>
