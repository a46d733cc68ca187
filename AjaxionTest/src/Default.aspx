<%@ Page language="c#" Codebehind="Default.aspx.cs" AutoEventWireup="false" Inherits="AjaxionTest.Default" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<HTML>
	<HEAD>
		<title>Ajaxion test</title>
		<script type="text/javascript" src="ajaxion.js"></script>
		<script type="text/javascript">
			function GetImageUrl(text)
			{
				document.getElementById('image').src = text;
			}

			// GetImageBinary's answer is a URL too: the image handler's.
			var GetImageBinary = GetImageUrl;
		</script>
	</HEAD>
	<body>
		<form id="Form1" method="post" runat="server">
			<p>
				<asp:TextBox id="text" runat="server"></asp:TextBox>
				<asp:Button id="btnShowTextAspNet" runat="server" Text="Show text (ASP.NET)"></asp:Button>
				<asp:TextBox id="result" runat="server"></asp:TextBox>
			</p>
			<p>
				<input id="imageUrl" type="text" value="blank.gif">
				<input id="btnAjaxWsGetImgUrl" type="button" value="Get image URL" runat="server">
			</p>
			<p>
				<input id="imageUrlIe6" type="text" value="blank.gif">
				<input id="btnAjaxWsGetImgUrl_ie6" type="button" value="Get image URL (IE6)" runat="server">
			</p>
			<p>
				<input id="imageBina" type="text" value="blank.gif">
				<input id="btnAjaxWsGetImgBinary" type="button" value="Get image binary" runat="server">
			</p>
			<img id="image" alt="">
		</form>
	</body>
</HTML>
