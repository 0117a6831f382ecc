namespace Brivevio.Gestor.PCL.Util
{
    /// <summary>
    /// Where an expired session sent the user to the login screen: 1 is the home, 2 the chat.
    /// </summary>
    public static class LoginForm
    {
        public const int MENSAGENS = 2;
    }
}
