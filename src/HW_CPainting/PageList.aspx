<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PageList.aspx.cs" Inherits="HW_CPainting.PageList" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>画作</title><script src="/js/page.js"></script></head>
<body>
    <div class="g-nav"><a href="/Index.aspx">首页</a> <a href="/Special.aspx">专题</a></div>
    <h3>分类</h3>
    <ul class="g-category"><%= c_builder %></ul>
    <h3>作者</h3>
    <ul class="g-author"><%= a_builder %></ul>
    <h3>朝代</h3>
    <ul class="g-dynasty"><%= d_builder %></ul>
    <ul class="g-tab">
        <li id="li_c" runat="server"><a href="?order=c">按分类</a></li>
        <li id="li_a" runat="server"><a href="?order=a">按作者</a></li>
        <li id="li_d" runat="server"><a href="?order=d">按朝代</a></li>
        <li id="li_s" runat="server"><form method="get" action="/PageList.aspx"><input name="search" /> <input type="submit" value="搜索" /></form></li>
    </ul>
    <div class="g-list"><%= list_builder %></div>
    <div class="g-page"><%= page_builder %></div>
</body>
</html>
