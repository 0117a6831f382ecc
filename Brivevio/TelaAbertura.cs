namespace Brivevio
{
    /// <summary>
    /// The screen the app opens on: the normal start, or a notification's page.
    /// </summary>
    public enum TelaAbertura
    {
        TelaPrincipal,
        TelaWebView
    }
}
