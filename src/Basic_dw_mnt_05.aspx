<%@ Page Language="C#" AutoEventWireup="true" Inherits="Modules_Basic_dw_Basic_dw_mnt_05" %>
<!DOCTYPE html>
<html>
<head><title>02-03-05</title></head>
<body>
  <form runat="server">
    <div id="Basic_dw_mnt_05" runat="server">
      <input type="hidden" id="hidHtml" runat="server" />
      <div id="divSurgery"></div>
    </div>
  </form>
  <script>document.getElementById('divSurgery').innerHTML = document.getElementById('hidHtml').value;</script>
</body>
</html>
