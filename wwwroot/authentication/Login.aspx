<%@ Page Language="C#" %>
<script runat="server">
	// The page that the control AuthenticationUtility is made for: registers a user, or logs one in.
	AuthenticationUtility authentication = new AuthenticationUtility();

	void Register(object sender, EventArgs e)
	{
		authentication.addUserToFile(username.Text, password.Text);
		result.Text = "Registered " + username.Text + ".";
	}

	void LogIn(object sender, EventArgs e)
	{
		if (authentication.verifyUser(username.Text, password.Text))
			result.Text = "The user and password are known.";
		else
			result.Text = "Unknown user or wrong password.";
	}
</script>
<html>
<head><title>Log in</title></head>
<body>
	<form runat="server">
		User name: <asp:TextBox id="username" runat="server" /><br />
		Password: <asp:TextBox id="password" TextMode="Password" runat="server" /><br />
		<asp:Button Text="Register" OnClick="Register" runat="server" />
		<asp:Button Text="Log in" OnClick="LogIn" runat="server" />
		<p><asp:Label id="result" runat="server" /></p>
	</form>
</body>
</html>
