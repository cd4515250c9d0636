<%@ Page Language="C#" %>
<script runat="server">
    void SignIn(object sender, EventArgs e)
    {
        MangoChat.ChatService.StartUserSession(Context, new MangoChat.User { UserId = UserId.Text, Username = Username.Text });
    }

    void SignOut(object sender, EventArgs e)
    {
        MangoChat.ChatService.StopUserSession(Context);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Chat</title></head>
<body>
    <form runat="server">
        User id <asp:TextBox ID="UserId" runat="server" />
        Name <asp:TextBox ID="Username" runat="server" />
        <asp:Button ID="SignInButton" Text="Sign in" OnClick="SignIn" runat="server" />
        <asp:Button ID="SignOutButton" Text="Sign out" OnClick="SignOut" runat="server" />
    </form>
    <script src="res.axd?v=1"></script>
</body>
</html>
