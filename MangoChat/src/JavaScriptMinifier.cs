namespace MangoChat
{
    public class JavaScriptMinifier
    {
    }
}
