<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Details.aspx.cs" Inherits="HW_CPainting.Details" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>画作详情</title></head>
<body>
    <div class="g-nav"><a href="/Index.aspx">首页</a> <a href="/PageList.aspx">画作</a></div>
    <h2><asp:Label ID="lb_title" runat="server" /></h2>
    <p>分类：<asp:Label ID="lb_CategoryLevelTwo" runat="server" /> 作者：<asp:Label ID="lb_Creator" runat="server" /> 朝代：<asp:Label ID="lb_Dynasty" runat="server" /></p>
    <img id="img_m" runat="server" alt="" />
    <p><asp:Label ID="lb_CreatorTo1" runat="server" /></p>
    <p><asp:Label ID="lb_Abstract" runat="server" /></p>
    <h3><asp:Label ID="lb_CreatorTo" runat="server" /></h3>
    <p><asp:Label ID="lb_CreatorInfo" runat="server" /></p>
    <div id="myModal" runat="server"><img id="img_b" runat="server" alt="" /></div>
    <h3>作者的其它作品</h3>
    <ul class="g-correlation"><%= correlation_builder %></ul>
</body>
</html>
