/*
 * Hosts the signed-in user's site in a WebView and builds a toolbar with chat and alert buttons.
 * Each constructor wires the web events, creates reusable alert and chat pages and loads the home
 * URL through Refresh, then opens any pending push URL. Refresh swaps in a new WebView that loads
 * the home address wrapped as the url parameter of the logoff address. After each load,
 * Web_Navigated reads a meta tag and, on login, expiry or error pages, pushes a LoginPage modal. A
 * "MudaWebView" message reopens the push URL.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Brivevio.Gestor.PCL.Interfaces;
using Brivevio.Gestor.PCL.MasterPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brivevio.Gestor.PCL.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Last user given to a constructor or to Refresh; Web_Navigated falls back to it for the
        /// greeting when Helpers.UsuarioLogado is null.
        /// </summary>
        private Usuario _usuarioLogado;
        /// <summary>
        /// Created once per HomePage and reused on every toolbar click, so its state persists
        /// between pushes.
        /// </summary>
        private AlertasPage _PageAlertas;
        public ChatViewPage _PageChatView;
        private MainPageCS _pageRoot;
        /// <summary>
        /// Only set when a non-null user is given; while null, ReconstroiToolbar does nothing.
        /// </summary>
        private ContadorMensagemChatUsuario _contadorMensagemChatUsuario;

        /// <summary>
        /// Each constructor calls this once with this page as subscriber, so any "MudaWebView"
        /// message sent with a HomePage sender reloads the push URL.
        /// </summary>
        private void AssinarMensagem()
        {
            MessagingCenter.Subscribe<HomePage>(this, "MudaWebView", (sender) =>
            {
                NavegaWebViewDadosDoPush();
            });
        }

        public ContadorMensagemChatUsuario ContadorMensagemChatUsuario
        {
            get
            {
                return _contadorMensagemChatUsuario;
            }
        }

        /// <summary>
        /// Abrir a URL do objeto KVP.PUSH
        /// </summary>
        private void NavegaWebViewDadosDoPush()
        {
            string url = Helpers.URL_ABRIR_PUSH;

            // A null or empty push URL leaves the current content untouched.
            if (!string.IsNullOrEmpty(url))
            {
                wait.IsVisible = true;

                // The target is URL-encoded into the query string of the logoff address, so
                // characters such as '&' or '?' in it become %26 and %3F and cannot split the
                // outer query.
                web.Source = new Uri(Helpers.getLogoffUrl() + "?url=" + WebUtility.UrlEncode(url));

                this.Content = web;
            }
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            wait.IsVisible = false;
        }

        /// <summary>
        /// Toolbar setup only touches ToolbarItems and can run before InitializeComponent;
        /// inicializarWebview must run after it because it uses the web element.
        /// </summary>
        public HomePage(Usuario usuarioLogado, MainPageCS pageRoot)
        {
            if (usuarioLogado != null)
            {
                //inicializar o objeto responsavel pela mensagem no chat
                _contadorMensagemChatUsuario = new ContadorMensagemChatUsuario(usuarioLogado);
            }


            inicializaToolBar(
                usuarioLogado != null
                ? usuarioLogado.QtdMensagemChat
                : null);

            InitializeComponent();

            inicializarWebview();

            wait.IsVisible = true;

            AssinarMensagem();

            _pageRoot = pageRoot;
            _usuarioLogado = usuarioLogado;

            _PageAlertas = new AlertasPage();
            _PageAlertas.AbrirLinkClicado += _PageAlertas_AbrirLinkClicado;

            _PageChatView = new ChatViewPage();

            // With more than one stored account, the master menu is opened so the user picks one
            // and nothing is loaded here; with zero or one, Refresh runs, and a null user returns
            // from it immediately.
            using (UsuarioDao UsuarioDao = new UsuarioDao())
            {
                if (UsuarioDao.ListarTodos().Count > 1)
                {
                    if (pageRoot != null)
                        pageRoot.IsPresented = true;
                }
                else
                    Refresh(usuarioLogado);

                UsuarioDao.Dispose();
            }


            //View ativa
            wait.IsVisible = false;

            // Runs last, so a pending push URL replaces the home page that Refresh just set.
            NavegaWebViewDadosDoPush();
        }

        /// <summary>
        /// Same setup as the other constructor, but without a root page: Refresh always runs
        /// regardless of how many accounts are stored.
        /// </summary>
        public HomePage(Usuario usuarioLogado)
        {
            if (usuarioLogado != null)
            {
                //inicializar o objeto responsavel pela mensagem no chat
                _contadorMensagemChatUsuario = new ContadorMensagemChatUsuario(usuarioLogado);
            }

            inicializaToolBar(
                usuarioLogado != null
                ? usuarioLogado.QtdMensagemChat
                : null);

            InitializeComponent();

            inicializarWebview();

            wait.IsVisible = true;

            AssinarMensagem();

            _usuarioLogado = usuarioLogado;

            _PageAlertas = new AlertasPage();
            _PageAlertas.AbrirLinkClicado += _PageAlertas_AbrirLinkClicado;

            _PageChatView = new ChatViewPage();

            Refresh(usuarioLogado);

            //View ativa
            wait.IsVisible = false;

            NavegaWebViewDadosDoPush();
        }

        private void inicializarWebview()
        {
            web.Navigated += Web_Navigated;
            web.Navigating += Web_Navigating;
        }

        /// <summary>
        /// ToolbarItems is cleared first so repeated calls do not pile up buttons. A null or
        /// "NAO_USA" count adds no chat button, "0" uses chat.png and any other value uses
        /// chat_feed.png; the alerts button is always added.
        /// </summary>
        private void inicializaToolBar(string qtdMensagemChat)
        {
            this.ToolbarItems.Clear();

            if (qtdMensagemChat != null
                && !"NAO_USA".Equals(qtdMensagemChat))
            {
                var tbiBotao = new ToolbarItem
                {
                    Icon = "0".Equals(qtdMensagemChat)
                            ? "chat.png"
                            : "chat_feed.png",
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                };
                tbiBotao.Clicked += btnChatView_Clicked;
                this.ToolbarItems.Add(tbiBotao);
            }

            var tbiBotaoAlertas = new ToolbarItem
            {
                Icon = "alertas.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            tbiBotaoAlertas.Clicked += btnAlertas_Clicked;
            this.ToolbarItems.Add(tbiBotaoAlertas);
        }

        /// <summary>
        /// Loads the chosen link in the current WebView; the "Aguarde..." title lasts until
        /// Web_Navigated replaces it with the greeting.
        /// </summary>
        private void _PageAlertas_AbrirLinkClicado(AbrirLinkEventArgs e)
        {
            this.Title = "Aguarde...";
            web.Source = e.UrlAbrir;
        }

        /// <summary>
        /// Shows a local notice instead of a site page and asks the user to pick an account.
        /// </summary>
        public void ResetaWebView()
        {
            HtmlWebViewSource content = new HtmlWebViewSource();
            content.Html = @"<html><body>
							  <h1>Conta removida</h1>
							  <p>Adicione uma nova conta ou selecione uma existente para continuar</p>
							  </body></html>";

            this.Title = "Selecione uma conta";
            this.web.Source = content;

            return;
        }


        /// <summary>
        /// A null user changes nothing. Otherwise a brand-new WebView is created, its handlers are
        /// attached and it becomes the page Content, and the toolbar is rebuilt from the user's
        /// QtdMensagemChat.
        /// </summary>
        public void Refresh(Usuario usuarioLogado)
        {
            try
            {
                if (usuarioLogado == null)
                    return;

                _usuarioLogado = usuarioLogado;

                //Mostrar Aguarde...
                this.Title = "Aguarde...";
                wait.IsVisible = true;

                // The field now points at a new instance that has no handlers until
                // inicializarWebview runs on the following step.
                web = new WebView
                {
                    Source = new Uri(Helpers.getLogoffUrl() + "?url=" + WebUtility.UrlEncode(Helpers.getHomeUrl(_usuarioLogado)))
                };

                inicializarWebview();

                this.Content = web;

                //reconstroi o toolbar
                inicializaToolBar(
                    usuarioLogado != null
                    ? usuarioLogado.QtdMensagemChat
                    : null);

                //View ativa
                wait.IsVisible = false;
            }
            catch (Exception)
            {
                // Fallback loads the home URL directly, skipping the logoff redirect.
                web.Source = new Uri(Helpers.getHomeUrl(_usuarioLogado));
            }
        }

        /// <summary>
        /// Shows the wait indicator and hides the WebView (its visibility is always the inverse of
        /// the indicator's) until Web_Navigated flips both back.
        /// </summary>
        public void SetTitle(string titulo)
        {
            wait.IsVisible = true;
            this.web.IsVisible = !wait.IsVisible;
            this.Title = titulo;
        }

        /// <summary>
        /// Greets the user from Helpers.UsuarioLogado, or from the stored field when that is null,
        /// then asks the loaded page for its brivevio_pagina meta value. Any exception from the
        /// script call or the login push is swallowed, so pages without a usable tag are simply
        /// left as they are.
        /// </summary>
        private async void Web_Navigated(object sender, WebNavigatedEventArgs e)
        {
            Usuario usuarioLogado = Helpers.UsuarioLogado;
            if (usuarioLogado == null)
                usuarioLogado = _usuarioLogado;

            this.Title = "Olá, " + usuarioLogado.NomeUsuario;

            wait.IsVisible = false;
            this.web.IsVisible = !wait.IsVisible;

            // Reads the current web view, which may be a newer WebView than the one that raised the
            // event, whether or not Refresh has made it the page's Content.
            WebView w = this.web;
            try
            {
                string paginaAtiva = await w.EvaluateJavaScriptAsync(
                    "document.querySelector('meta[name=\"brivevio_pagina\"]').content");

                if (!string.IsNullOrEmpty(paginaAtiva))
                {

                    // Matching is case-insensitive through ToLower: for example "LoginPage"
                    // becomes "loginpage" and matches "login".
                    if (paginaAtiva.ToLower().Contains("login")
                        || paginaAtiva.ToLower().Contains("expirada")
                        || paginaAtiva.ToLower().Contains("errorpage"))
                    {

                        HtmlWebViewSource content = new HtmlWebViewSource();
                        content.Html = @"<html><body>
							  <p>Sessão expirada. Por favor, aguarde...</p>
							  </body></html>";
                        // The notice has no brivevio_pagina meta tag, so a later Navigated for it
                        // finds nothing to match and does not push another login page.
                        w.Source = content;

                        wait.IsVisible = true;

                        LoginPage login = new LoginPage(usuarioLogado, 1);
                        await Navigation.PushModalAsync(login);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Abrir a URL de FileDownloadServlet, que, para Android ou IOS, é uma tela de download
        /// </summary>
        private void Web_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Only absolute, well-formed URLs are checked; any other navigation proceeds in the
            // view unchanged.
            if (Uri.IsWellFormedUriString(e.Url, UriKind.Absolute))
            {
                // Matching URLs are handed to the device to open outside the app, and the in-view
                // navigation is cancelled.
                if (e.Url.Contains("downloadDevice=downloadDevice"))
                {
                    //Abrir a URL no browser
                    Device.OpenUri(new Uri(e.Url));

                    e.Cancel = true;
                }
            }
        }

        private async void btnAlertas_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(_PageAlertas);
            //corrige bug que a página se petrificava
            await Task.Delay(5);
        }

        private async void btnChatView_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(_PageChatView);
            //corrige bug que a página se petrificava
            await Task.Delay(500);
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the back button cannot pop this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Refreshes the chat counter first, then rebuilds the toolbar from RetornoOriginal using
        /// the same count rules as inicializaToolBar; it does nothing when no counter exists.
        /// </summary>
        public async void ReconstroiToolbar()
        {
            if (this.ContadorMensagemChatUsuario != null)
            {
                //consulta e retorna para p toolbar
                await this.ContadorMensagemChatUsuario.Inicializa();
                inicializaToolBar(this.ContadorMensagemChatUsuario.RetornoOriginal);
            }
        }
    }

    /// <summary>
    /// Plain class holding a single settable Test string.
    /// </summary>
    public class ParametrosPush
    {
        public string Test { get; set; }
    }
}
