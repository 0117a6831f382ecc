// Stand-in for an Android phone: it starts an activity as Android would (an Intent with the
// given extras, then OnCreate, OnStart, OnPostCreate, OnResume), runs all UI work on one UI
// thread, and after each command shows the visible page as text. Commands come one a line:
// type NAME TEXT, pick NAME INDEX, tap TEXT, row N, action N TEXT, pull, link N, menu, back,
// stop, resume, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public static class Phone
    {
        public static UiThread Ui { get; internal set; }

        /// <summary>
        /// The launcher badge, once the app has set it.
        /// </summary>
        public static int? Badge { get; internal set; }

        static readonly List<string> _navegador = new List<string>();
        static readonly List<AlertArguments> _alertas = new List<AlertArguments>();
        static Activity _activity;
        static Page _visivel;
        static bool _parado;

        /// <summary>
        /// Addresses handed to the system browser.
        /// </summary>
        public static void OpenBrowser(string url)
        {
            lock (_navegador) _navegador.Add(url);
        }

        public static void Run<T>(string[] extras) where T : Activity, new()
        {
            // Android always gives the app its files folder.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "Documents"));

            var intent = new Intent(Intent.ActionMain);
            foreach (var extra in extras)
            {
                int i = extra.IndexOf('=');
                if (i <= 0)
                    continue;
                if (intent.Extras == null)
                    intent.Extras = new Bundle();
                intent.Extras.PutString(extra.Substring(0, i), extra.Substring(i + 1));
            }

            Ui = new UiThread();
            Ui.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alerta) => _alertas.Add(alerta));
                _activity = new T { Intent = intent };
                Android.App.Application.Context = _activity;
                _activity.Create();
            });
            Mostra();

            string linha;
            while ((linha = Console.ReadLine()) != null)
            {
                linha = linha.Trim();
                if (linha.Length == 0)
                    continue;
                Console.WriteLine("> " + linha);
                if (linha == "quit")
                    break;
                Ui.Invoke(() => Comando(linha));
                Mostra();
            }
            Ui.Invoke(() =>
            {
                if (!_parado)
                    _activity.Stop();
                _activity.Destroy();
            });
        }

        static bool AlertaAberto()
        {
            return _alertas.Count > 0;
        }

        /// <summary>
        /// Lets the app settle (page changes and web view loads included), then prints the screen.
        /// </summary>
        static void Mostra()
        {
            for (int rodada = 0; rodada < 50; rodada++)
            {
                Ui.EsperaQuieto(AlertaAberto);
                if (!Ui.Invoke(Sincroniza))
                    break;
            }
            // A blank line ends each screen.
            Console.WriteLine(Ui.Invoke(() => Screen.Render(_visivel, _alertas.FirstOrDefault(), Badge, Navegador())));
            Console.Out.Flush();
        }

        static List<string> Navegador()
        {
            lock (_navegador)
            {
                var enviados = _navegador.ToList();
                _navegador.Clear();
                return enviados;
            }
        }

        /// <summary>
        /// The visible page: the top modal, else the main page; in a MasterDetailPage the master
        /// while it is presented, else the detail; in a NavigationPage its current page.
        /// </summary>
        static List<Page> Cadeia()
        {
            var cadeia = new List<Page>();
            var app = Xamarin.Forms.Application.Current;
            Page pagina = app == null ? null : app.MainPage;
            if (pagina == null)
                return cadeia;
            var modais = pagina.Navigation.ModalStack;
            if (modais.Count > 0)
                pagina = modais[modais.Count - 1];
            while (pagina != null)
            {
                cadeia.Add(pagina);
                if (pagina is MasterDetailPage mestre)
                    pagina = mestre.IsPresented ? mestre.Master : mestre.Detail;
                else if (pagina is NavigationPage navegacao)
                    pagina = navegacao.CurrentPage;
                else
                    break;
            }
            return cadeia;
        }

        /// <summary>
        /// Brings the platform up to date with the app: appearing and disappearing pages, and web
        /// views whose source changed. True when anything was done.
        /// </summary>
        static bool Sincroniza()
        {
            var cadeia = Cadeia();
            var topo = cadeia.LastOrDefault();
            if (topo != _visivel)
            {
                var antiga = _visivel;
                _visivel = topo;
                foreach (var pagina in cadeia)
                    pagina.IsPlatformEnabled = true;
                if (antiga != null)
                    antiga.SendDisappearing();
                if (topo != null)
                    topo.SendAppearing();
                return true;
            }
            bool carregou = false;
            if (topo != null)
                foreach (var web in Screen.Visiveis<WebView>(topo))
                    carregou |= Web.Sincroniza(web);
            return carregou;
        }

        static void Comando(string linha)
        {
            var partes = linha.Split(' ', 2);
            var resto = partes.Length > 1 ? partes[1] : "";
            var pagina = _visivel;
            switch (partes[0])
            {
                case "type":
                    {
                        var nome = resto.Split(' ', 2);
                        var entry = Screen.Visiveis<Entry>(pagina).FirstOrDefault(e => e.StyleId == nome[0] || e.Placeholder == nome[0]);
                        if (entry == null) { Falha(linha); return; }
                        entry.Text = nome.Length > 1 ? nome[1] : "";
                        return;
                    }
                case "pick":
                    {
                        var nome = resto.Split(' ');
                        var picker = Screen.Visiveis<Picker>(pagina).FirstOrDefault(p => p.StyleId == nome[0] || p.Title == nome[0]);
                        if (picker == null || nome.Length < 2) { Falha(linha); return; }
                        picker.SelectedIndex = int.Parse(nome[1]);
                        return;
                    }
                case "tap":
                    Toca(pagina, resto, linha);
                    return;
                case "row":
                    {
                        var lista = Screen.Visiveis<ListView>(pagina).FirstOrDefault();
                        var item = lista == null ? null : Screen.Itens(lista).ElementAtOrDefault(int.Parse(resto) - 1);
                        if (item == null) { Falha(linha); return; }
                        lista.SelectedItem = item;
                        return;
                    }
                case "action":
                    {
                        var acao = resto.Split(' ', 2);
                        var lista = Screen.Visiveis<ListView>(pagina).FirstOrDefault();
                        var celula = lista == null ? null : lista.TemplatedItems.ElementAtOrDefault(int.Parse(acao[0]) - 1);
                        var menu = celula == null || acao.Length < 2 ? null : celula.ContextActions.FirstOrDefault(m => m.Text == acao[1]);
                        if (menu == null) { Falha(linha); return; }
                        ((IMenuItemController)menu).Activate();
                        return;
                    }
                case "pull":
                    {
                        var lista = Screen.Visiveis<ListView>(pagina).FirstOrDefault(l => l.IsPullToRefreshEnabled);
                        if (lista == null) { Falha(linha); return; }
                        lista.BeginRefresh();
                        return;
                    }
                case "link":
                    {
                        var web = Screen.Visiveis<WebView>(pagina).FirstOrDefault();
                        if (web == null || !Web.Link(web, int.Parse(resto))) Falha(linha);
                        return;
                    }
                case "menu":
                    {
                        var mestre = Cadeia().OfType<MasterDetailPage>().LastOrDefault();
                        if (mestre == null) { Falha(linha); return; }
                        mestre.IsPresented = true;
                        return;
                    }
                case "back":
                    Volta();
                    return;
                case "stop":
                    if (!_parado)
                        _activity.Stop();
                    _parado = true;
                    return;
                case "resume":
                    if (_parado)
                        _activity.Restart();
                    _parado = false;
                    return;
                default:
                    Falha(linha);
                    return;
            }
        }

        static void Falha(string linha)
        {
            Console.WriteLine("(nothing on the screen answers: " + linha + ")");
        }

        static void Toca(Page pagina, string texto, string linha)
        {
            var alerta = _alertas.FirstOrDefault();
            if (alerta != null)
            {
                // An open alert takes every tap; only its buttons answer.
                if (texto != alerta.Accept && texto != alerta.Cancel) { Falha(linha); return; }
                _alertas.RemoveAt(0);
                alerta.SetResult(texto == alerta.Accept);
                return;
            }
            var item = pagina.ToolbarItems.FirstOrDefault(t => Screen.Icone(t) == texto);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            var botao = Screen.Visiveis<Button>(pagina).FirstOrDefault(b => b.Text == texto || b.StyleId == texto);
            if (botao == null || !botao.IsEnabled) { Falha(linha); return; }
            botao.SendClicked();
        }

        /// <summary>
        /// The back button: a presented menu closes; else the top modal's back button, popped when
        /// it doesn't handle it; else the main page's.
        /// </summary>
        static void Volta()
        {
            var cadeia = Cadeia();
            var mestre = cadeia.OfType<MasterDetailPage>().LastOrDefault();
            if (mestre != null && mestre.IsPresented)
            {
                mestre.IsPresented = false;
                return;
            }
            var raiz = Xamarin.Forms.Application.Current.MainPage;
            var modais = raiz.Navigation.ModalStack;
            if (modais.Count > 0)
            {
                if (!modais[modais.Count - 1].SendBackButtonPressed())
                    raiz.Navigation.PopModalAsync();
                return;
            }
            raiz.SendBackButtonPressed();
        }
    }
}
