<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        MangoChat.ChatService.Start();
    }
</script>
