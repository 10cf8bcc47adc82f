<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Special.aspx.cs" Inherits="HW_CPainting.Special" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>专题</title><script src="/js/page.js"></script></head>
<body>
    <div class="g-nav"><a href="/Index.aspx">首页</a> <a href="/PageList.aspx">画作</a></div>
    <ul class="g-special"><%= s_builder %></ul>
    <div class="g-page"><%= page_builder %></div>
</body>
</html>
