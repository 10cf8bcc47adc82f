<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Index.aspx.cs" Inherits="HW_CPainting.Index" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>中国画</title></head>
<body>
    <div class="g-nav"><a href="/Index.aspx">首页</a> <a href="/PageList.aspx">画作</a> <a href="/Special.aspx">专题</a> <a href="/login/LoginSingle.aspx">登录</a></div>
    <h3>分类</h3>
    <ul class="g-category"><%= c_builder %></ul>
    <h3>作者</h3>
    <ul class="g-author"><%= a_builder %></ul>
    <h3>朝代</h3>
    <ul class="g-dynasty"><%= d_builder %></ul>
    <h3>推荐</h3>
    <ul class="g-recommend"><%= recommend_builder %></ul>
    <h3>最新</h3>
    <ul class="g-latest"><%= latest_builder %></ul>
</body>
</html>
