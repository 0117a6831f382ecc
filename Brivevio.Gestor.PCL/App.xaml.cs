namespace Brivevio.Gestor.PCL
{
    using System;
    using System.IO;
    using System.Linq;
    using Brivevio.Gestor.Info.Escola;
    using Brivevio.Gestor.PCL.Interfaces;
    using Brivevio.Gestor.PCL.Paginas;
    using Xamarin.Forms;
    using SQLite;
    
    public partial class App : Application
    {
        private DadosDaEscola _dadosEscola;

        /// <summary>
        /// Inicializa o Aplicativo Principal do Xamarin
        /// </summary>
        /// <param name="escola"></param>
        public App(DadosDaEscola escola)
        {
            InitializeComponent();

            this._dadosEscola = escola;
            //Carrega Dados Básicos da Escola
            Helpers.Escola = escola;

            InicializaDB();


            this.MainPage = new LoginPage(false);

        }

        static void FecharCommand()
        {
            //Evento de fechamento do modal
            Helpers.URL_ABRIR_PUSH = null;
            // Clearing the push URL first means a page reopened later does not load the
            // notification's address again.
            Application.Current.MainPage.Navigation.PopModalAsync(true);
        }
        static void AbreTelaLogin()
        {
            Application.Current.MainPage.Navigation.PopModalAsync(true);
        }

        /// <summary>
        /// Inicializa o Aplicativo Principal do  Xamarin quando o  usuário saiu do aplicativo através do pushi
        /// </summary>
        /// <param name="urlBrowser">URL que vai ser aberta</param>
        /// <param name="loginPushed">Login enviado pela API</param>
        /// <param name="tipoLogin">TIpo de Login Responsável, o Sistema pode logar várias vezes com o mesmo Login, pois cada uma é de um tipo de pessoa diferente, aluno ou professor</param>
        public App(DadosDaEscola escola, string urlBrowser, string loginPushed, TipoLogin tipoLogin)
        {
            InitializeComponent();

            this._dadosEscola = escola;
            //Carrega Dados Básicos da Escola
            Helpers.Escola = escola;

            InicializaDB();

            UsuarioDao usuarioDao = new UsuarioDao();
            // Login is compared without regard to case, and the type must match too. The same
            // login can exist once as a student and once as a teacher, and only the entry of the
            // pushed type is taken. A null loginPushed throws here.
            var usuarioEncontrado = usuarioDao.ListarTodos().Where(a => a.Login.ToLower() == loginPushed.ToLower() && a.Tipo == tipoLogin).FirstOrDefault();

            if (usuarioEncontrado != null)
            {
                // A notification without a URL falls back to that account's home page.
                if (string.IsNullOrEmpty(urlBrowser))
                {
                    urlBrowser = Helpers.getHomeUrl(usuarioEncontrado);
                }
                Helpers.URL_ABRIR_PUSH = urlBrowser;
                usuarioEncontrado.UrlAbrirPush = urlBrowser;
                this.MainPage = new LoginPage(usuarioEncontrado);
                // This sends a freshly created HomePage as the sender, so subscribers receive that
                // instance and not one currently on screen.
                MessagingCenter.Send<HomePage>(new HomePage(usuarioEncontrado), "MudaWebView");

            }
            else
            {
                // An empty string here, not null, marks a push that matched no saved account.
                Helpers.URL_ABRIR_PUSH = "";
                this.MainPage = new LoginPage(false);
            }


            usuarioDao.Dispose();



        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        /// <summary>
        /// Inicializa os DAOs
        /// </summary>
        private void InicializaDB()
        {
            // Tables are created before any page or DAO touches the database. CreateTable keeps
            // existing rows and only adds missing tables or columns.
            IConfig config = DependencyService.Get<IConfig>();
            // Each school has its own database file inside the platform directory supplied by
            // IConfig.
            var _sqlConnection = new SQLiteConnection(Path.Combine(config.DiretorioDb, this._dadosEscola.NomeBancoDados));
            _sqlConnection.CreateTable<Usuario>();
            _sqlConnection.CreateTable<Alerta>();
            _sqlConnection.Dispose();
        }

        protected override void OnResume()
        {
            base.OnResume();

            var page = Helpers.HOME_PAGE;
            // HOME_PAGE is null until a home page has been registered, so a resume before login
            // does nothing.
            if (page != null) page.ReconstroiToolbar();
        }
    }
}
