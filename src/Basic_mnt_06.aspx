<%@ Page Language="C#" AutoEventWireup="true" Inherits="Modules_Basic_mnt_Basic_mnt_06" %>
<!DOCTYPE html>
<html>
<head><title>02-03-06</title></head>
<body>
  <form runat="server">
    <div id="Basic_mnt_06" runat="server"></div>
    <div id="dialogSurgeryForm" runat="server"></div>
  </form>
</body>
</html>
