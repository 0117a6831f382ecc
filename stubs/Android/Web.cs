// Part of the device stand-in: Android's web view. A WebView whose Source changed is loaded:
// Navigating first (a cancelled navigation stops there), then an http(s) address is fetched,
// following redirects, with one cookie store for all web views, and Navigated follows with the
// final address. As on Android, HTML given as an HtmlWebViewSource is shown without Navigated.
// EvaluateJavaScriptAsync answers only the script that reads a meta tag's content. Nothing is
// rendered or run: the screen shows the address, the page's text and its links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace StandIn
{
    public static class Web
    {
        class Estado
        {
            public WebViewSource Carregado;
            public string Url;
            public string Html = "";
            public bool Falhou;
            public int Geracao;
        }

        static readonly ConditionalWeakTable<WebView, Estado> _estados = new ConditionalWeakTable<WebView, Estado>();
        static readonly HttpClient _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        static readonly Regex _meta = new Regex("^document\\.querySelector\\('meta\\[name=\"([^\"]+)\"\\]'\\)\\.content$");
        static readonly Regex _links = new Regex("<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        static Estado EstadoDe(WebView web)
        {
            Estado estado;
            if (_estados.TryGetValue(web, out estado))
                return estado;
            estado = new Estado();
            _estados.Add(web, estado);
            web.EvaluateJavaScriptRequested += script => Task.FromResult(Avalia(estado, script));
            return estado;
        }

        /// <summary>
        /// Loads the web view's source when it differs from what it last loaded.
        /// </summary>
        public static bool Sincroniza(WebView web)
        {
            var estado = EstadoDe(web);
            var fonte = web.Source;
            if (fonte == null || fonte == estado.Carregado)
                return false;
            estado.Carregado = fonte;
            if (fonte is HtmlWebViewSource html)
            {
                estado.Geracao++;
                estado.Url = null;
                estado.Html = html.Html ?? "";
                estado.Falhou = false;
                return true;
            }
            Navega(web, estado, ((UrlWebViewSource)fonte).Url);
            return true;
        }

        /// <summary>
        /// Follows link N of the page, as a tap on it would.
        /// </summary>
        public static bool Link(WebView web, int numero)
        {
            var estado = EstadoDe(web);
            var link = Links(estado).ElementAtOrDefault(numero - 1);
            if (link.Url == null)
                return false;
            Navega(web, estado, link.Url);
            return true;
        }

        static void Navega(WebView web, Estado estado, string url)
        {
            var fonte = web.Source;
            var navegando = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, fonte, url);
            ((IWebViewController)web).SendNavigating(navegando);
            if (navegando.Cancel)
                return;

            int geracao = ++estado.Geracao;
            var ui = Phone.Ui;
            ui.OperationStarted();
            Busca(url).ContinueWith(busca => ui.Post(_ =>
            {
                try
                {
                    if (geracao != estado.Geracao)
                        return;
                    var (final, html, falhou) = busca.Result;
                    estado.Url = final;
                    estado.Html = html;
                    estado.Falhou = falhou;
                    var nova = new UrlWebViewSource { Url = final };
                    estado.Carregado = nova;
                    ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, nova);
                    ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, nova, final,
                        falhou ? WebNavigationResult.Failure : WebNavigationResult.Success));
                }
                finally
                {
                    ui.OperationCompleted();
                }
            }, null));
        }

        static async Task<(string, string, bool)> Busca(string url)
        {
            // An address that is not http(s) is not fetched and shows an empty page reported as
            // Success, whereas an Android web view loads about:, data: and file: addresses itself.
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                return (url, "", false);
            try
            {
                using (var resposta = await _http.GetAsync(url))
                    return (resposta.RequestMessage.RequestUri.AbsoluteUri, await resposta.Content.ReadAsStringAsync(), false);
            }
            catch (Exception e)
            {
                // A failed fetch keeps the requested address and shows the exception's message as
                // the page text, whereas Android shows its own error page.
                return (url, e.Message, true);
            }
        }

        static string Avalia(Estado estado, string script)
        {
            var pedido = _meta.Match(script);
            if (!pedido.Success)
                return "null";
            var tag = Regex.Match(estado.Html, "<meta\\s[^>]*name=\"" + Regex.Escape(pedido.Groups[1].Value) + "\"[^>]*>", RegexOptions.IgnoreCase);
            var conteudo = Regex.Match(tag.Value, "content=\"([^\"]*)\"");
            return conteudo.Success ? "\"" + WebUtility.HtmlDecode(conteudo.Groups[1].Value) + "\"" : "null";
        }

        static IEnumerable<(string Texto, string Url)> Links(Estado estado)
        {
            foreach (Match link in _links.Matches(estado.Html))
            {
                Uri absoluto;
                var endereco = WebUtility.HtmlDecode(link.Groups[1].Value);
                if (estado.Url != null && Uri.TryCreate(new Uri(estado.Url), endereco, out absoluto))
                    endereco = absoluto.AbsoluteUri;
                yield return (Texto(link.Groups[2].Value).Trim(), endereco);
            }
        }

        static string Texto(string html)
        {
            html = Regex.Replace(html, "<(head|script|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<(br|/p|/h\\d|/div|/li|/tr|/title|/a)[^>]*>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
        }

        public static void Descreve(WebView web, StringBuilder tela)
        {
            var estado = EstadoDe(web);
            tela.AppendLine("web: " + (estado.Url ?? (estado.Carregado is HtmlWebViewSource ? "(html)" : "(blank)")) + (estado.Falhou ? " (failed)" : ""));
            var linhas = Texto(estado.Html).Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0);
            foreach (var linha in linhas.Take(8))
                tela.AppendLine("  " + linha);
            int n = 0;
            foreach (var link in Links(estado))
                tela.AppendLine("  link " + (++n) + ": " + link.Texto + " -> " + link.Url);
        }
    }
}
