<%@ Control Language="C#" AutoEventWireup="true" Inherits="eCommerceProductGrid.UserControls.ProductDetails" %>
<h1><asp:Label ID="Title" runat="server" /></h1>
<asp:Image ID="Image" runat="server" />
