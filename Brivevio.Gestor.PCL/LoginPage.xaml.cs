/*
 * Shows a login form that waits until a device token exists in Helpers.TOKEN, then checks the
 * typed credentials against a web service, saves the account through UsuarioDao and moves on to
 * the next page. The constructors pick a mode: adding an account, signing in again as a stored
 * user, or logging back in after a session expired (a nonzero origin). configuraAcessoUsuario
 * fills the fields and sets LoginAutomatico. WaitToken runs on a background task and, once the
 * token exists, either calls EfetuaLogin itself or enables the button. The flags _adicionaConta
 * and _sessaoExpiradaorigem decide whether the device token is registered and where navigation
 * goes after login.
 */
using System;
using System.Threading.Tasks;
using System.Xml.XPath;
using System.Linq;
using Brivevio.Gestor.PCL.Paginas;
using Brivevio.Gestor.ServiceHelper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brivevio.Gestor.PCL.MasterPage;
using Brivevio.Gestor.PCL.Util;
using Brivevio.Gestor.Info.Escola;
using Xamarin.Essentials;

namespace Brivevio.Gestor.PCL
{
    public partial class LoginPage : ContentPage
    {
        private Task _taskToken = null;
        private string _url = null;
        private bool LoginAutomatico = false;
		private bool _adicionaConta = false;
        /// <summary>
        /// The value 0 means a normal login; 1 refreshes the home page after login;
        /// LoginForm.MENSAGENS refreshes the chat view; any positive value makes OnAppearing start
        /// the token wait instead of the constructor.
        /// </summary>
        private int _sessaoExpiradaorigem;


        public LoginPage(bool AdicionaConta)
        {
            InitializeComponent();

            _adicionaConta = AdicionaConta;

            _sessaoExpiradaorigem = 0;
            btnCancelar.IsVisible = AdicionaConta;
            btnNaoSouAluno.IsVisible = !AdicionaConta;

            // WaitToken reads LoginAutomatico only inside its main-thread callback, after the
            // token exists, so the prefill below can still set it.
            _taskToken = new Task(() => WaitToken());
            _taskToken.Start();

            if (!_adicionaConta)
            {
                UsuarioDao dao = new UsuarioDao();
                // Picks the first stored user flagged UltimoUsuarioLogado; when there is none the
                // form stays editable for a manual login.
                Usuario usuario = dao.ListarTodos().Where(a => a.UltimoUsuarioLogado == true).FirstOrDefault();

                if (usuario == null)
                {
                    dao.Dispose();
                    return;
                }
                dao.Dispose();

                configuraAcessoUsuario(usuario);
            }
        }

        /// <summary>
        /// Opens the page for a known user with the extra buttons hidden; after the token arrives,
        /// WaitToken logs in automatically.
        /// </summary>
        public LoginPage(Usuario usuarioLogado)
        {
            InitializeComponent();

            _adicionaConta = false;
            _sessaoExpiradaorigem = 0;
            btnCancelar.IsVisible = false;
            btnEsqueciSenha.IsVisible = false;
            btnNaoSouAluno.IsVisible = false;

            configuraAcessoUsuario(usuarioLogado);

            _taskToken = new Task(() => WaitToken());
            _taskToken.Start();

        }

        public LoginPage(Usuario usuarioLogado, int sessaoExpiradaorigem)
        {
            InitializeComponent();

            _sessaoExpiradaorigem = sessaoExpiradaorigem;
            _adicionaConta = false;
            btnCancelar.IsVisible = false;
            btnEsqueciSenha.IsVisible = false;
            btnNaoSouAluno.IsVisible = false;

            configuraAcessoUsuario(usuarioLogado);

            // A nonzero origin leaves the task to OnAppearing, so the wait starts each time the
            // page is shown.
            if (sessaoExpiradaorigem == 0)
            {
                _taskToken = new Task(() => WaitToken());
                _taskToken.Start();
            }

        }

        /// <summary>
        /// The account type enum value is used directly as the picker index;
        /// Handle_SelectedIndexChanged relies on the same mapping. The form is swapped for the
        /// waiting panel.
        /// </summary>
        private void configuraAcessoUsuario(Usuario usuario)
        {
            _url = usuario.UrlAbrirPush;
            drpTipoAcesso.SelectedIndex = (int)usuario.Tipo;
            txtUsuario.Text = usuario.Login;
            txtSenha.Text = usuario.Senha;
            LoginAutomatico = true;
            stControles.IsVisible = !LoginAutomatico;
            stAguarde.IsVisible = LoginAutomatico;
        }

        /// <summary>
        /// Runs on a worker thread, so every UI change goes through BeginInvokeOnMainThread.
        /// </summary>
        private void WaitToken()
        {
            while (string.IsNullOrEmpty(Helpers.TOKEN))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btnLogin.IsEnabled = false;
                    btnLogin.Text = "Aguardando registro na rede...";
                });

                // The task waits on itself, which cannot finish while it runs, so this returns
                // after the 1000 ms timeout and acts as a one-second poll interval.
                _taskToken.Wait(1000);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // Logs in by itself only when the fields were prefilled and the page is not adding
                // an account.
                if (LoginAutomatico && !_adicionaConta)
                {
                    btnLogin.IsEnabled = false;
                    EfetuaLogin();
                }

                // This runs right after EfetuaLogin returns at its first await, so the button is
                // enabled again while the request is still in progress.
                btnLogin.IsEnabled = true;
                btnLogin.Text = "Entrar";
            });
        }

        private void btnLogin_Clicked(object sender, EventArgs e)
        {
            this.EfetuaLogin();
        }

        private void btnCancelar_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync(true);
        }

        private void btnEsqueciSenha_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushModalAsync(new EsqueciSenhaPage());
        }
        
        private async void btnNaoSouAluno_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync(Helpers.Escola.URLHomePage, BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Because this is async void, every error is caught here; the finally block always shows
        /// the form again and disposes the dao.
        /// </summary>
        private async void EfetuaLogin()
        {
            UsuarioDao dao = new UsuarioDao();
            try
            {
                TipoLogin acessoTipo = (TipoLogin)drpTipoAcesso.SelectedIndex;
                string usuario = txtUsuario.Text;
                string senha = txtSenha.Text;

                wait.IsVisible = true;

                if (string.IsNullOrEmpty(Helpers.TOKEN))
                {

                    await DisplayAlert("Aguarde", "Estamos registrando seu dispositivo para receber notificações. Aguarde...", "Entendi");
                    return;
                }

                // The login URL carries the type, user and password; a non-empty errorMessage in
                // the reply means the server refused the login.
                login user = Helpers.xmlDeserializer_Login(await HttpRequestHelper.getWebString(Helpers.getLoginUrl(acessoTipo, usuario, senha)));

                if (!string.IsNullOrEmpty(user.errorMessage))
                {
                    await DisplayAlert("Aviso", user.errorMessage, "OK");
                    wait.IsVisible = false;
                    return;
                }

                Usuario usuarioLogado = new Usuario
                {
                    NomeUsuario = user.completeName,
                    Tipo = acessoTipo,
                    Login = usuario,
                    Senha = senha,
                    Foto = user.foto,
                    UrlAbrirPush = _url,
                    QtdMensagemChat = user.qtdMensagemChat
                };

                // The user is saved before the token is registered, so if registration throws, the
                // catch shows the error but the record stays stored.
                dao.Insert(usuarioLogado);

                if (_sessaoExpiradaorigem == 0)
                {
                    await RegistraTokenAluno(usuarioLogado);
                }

                // Marks this user as the one the first constructor will pick at the next start.
                dao.SetUltimoLogin(usuarioLogado);

                ClearUI();

                // Checked in order: origin 1, then the messages origin, then add-account mode;
                // otherwise the user becomes the global Helpers.UsuarioLogado and the main page
                // opens as a modal.
                if (_sessaoExpiradaorigem == 1)
                {
                    Helpers.HOME_PAGE.Refresh(usuarioLogado);
                    await this.Navigation.PopModalAsync(true);
                }
                else if (_sessaoExpiradaorigem == LoginForm.MENSAGENS)
                {
                    Helpers.HOME_PAGE._PageChatView.Refresh();
                    await this.Navigation.PopModalAsync(true);
                }
                else if (_adicionaConta)
                {
                    await this.Navigation.PopModalAsync(true);
                }
                else
                {
                    Helpers.UsuarioLogado = usuarioLogado;
                    await this.Navigation.PushModalAsync(new MainPageCS(usuarioLogado));
                }
            }
            catch (Exception ex)
            {
                wait.IsVisible = false;
                await DisplayAlert("Erro: ", ex.Message, "OK");
            }
            finally
            {
                stControles.IsVisible = true;
                stAguarde.IsVisible = false;
                dao.Dispose();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_sessaoExpiradaorigem > 0)
            {
                _taskToken = new Task(() => WaitToken());
                _taskToken.Start();
            }
        }

        /// <summary>
        /// EfetuaLogin ignores the returned response text; only an exception changes the flow.
        /// </summary>
        private async Task<string> RegistraTokenAluno(Usuario usuario)
        {
            return await HttpRequestHelper.getWebString(Helpers.getUrlRegistration(usuario));
        }

        private void ClearUI()
        {
            wait.IsVisible = false;
            drpTipoAcesso.SelectedIndex = -1;
            txtUsuario.Text = "";
            txtSenha.Text = "";
        }

        private void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any other index, including -1 after ClearUI, keeps the last placeholder.
            if (drpTipoAcesso.SelectedIndex == (int)TipoLogin.Aluno)
                txtUsuario.Placeholder = "RM";

            if (drpTipoAcesso.SelectedIndex == (int)TipoLogin.Professor)
                txtUsuario.Placeholder = "Usuário";
        }
    }
}
