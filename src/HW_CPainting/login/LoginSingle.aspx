<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LoginSingle.aspx.cs" Inherits="HW_CPainting.login.LoginSingle" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>登录</title></head>
<body>
    <form id="form1" runat="server">
        用户名 <input name="usercode" /> 密码 <input name="password" type="password" /> <input type="submit" value="登录" />
    </form>
</body>
</html>
