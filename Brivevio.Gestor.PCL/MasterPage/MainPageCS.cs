using Gestor;
using Brivevio.Gestor.PCL.Paginas;
using Xamarin.Forms;

namespace Brivevio.Gestor.PCL.MasterPage
{
    /// <summary>
    /// Tela principal do usuário logado: o menu lateral com as contas e a home do portal.
    /// </summary>
    public class MainPageCS : MasterDetailPage
    {
        private MasterPageCS _masterPage;
        private HomePage _homePage;

        public MainPageCS(Usuario usuario)
        {
            // O menu vem antes da home, que pode abri-lo no construtor.
            _masterPage = new MasterPageCS();
            Master = _masterPage;

            _homePage = new HomePage(usuario, this);
            // Published globally so LoginPage can refresh this home page after an expired session.
            Helpers.HOME_PAGE = _homePage;
            Detail = new NavigationPage(_homePage);

            _masterPage.ListView.ItemSelected += ListView_ItemSelected;
            _masterPage.OnGerenciarClicked += GerenciarContas;
            _masterPage.SobreClicked += Sobre;
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item == null)
                return;

            // An account switch sets the global user, stores it as the last login, then reloads
            // the home page, in that order.
            Helpers.UsuarioLogado = item.UsuariosLogado;
            using (UsuarioDao dao = new UsuarioDao())
            {
                dao.SetUltimoLogin(item.UsuariosLogado);
            }
            _homePage.Refresh(item.UsuariosLogado);

            // Clearing the selection lets the same entry fire again on the next tap. Setting
            // IsPresented to false closes the menu.
            _masterPage.ListView.SelectedItem = null;
            IsPresented = false;
        }

        private async void GerenciarContas()
        {
            var pagina = new GerenciaContasPage();
            pagina.ContaDeletada += ContaDeletada;
            await Navigation.PushModalAsync(pagina);
        }

        private void ContaDeletada(DeletaContaEventArgs e)
        {
            var logado = Helpers.UsuarioLogado;
            // Login is compared case-insensitively. Only deleting the active account resets the
            // web view; a null Login throws.
            if (logado != null && logado.Tipo == e.UsuarioDeletado.Tipo
                && logado.Login.ToLower() == e.UsuarioDeletado.Login.ToLower())
            {
                _homePage.ResetaWebView();
            }
        }

        private async void Sobre()
        {
            var escola = Helpers.Escola;
            await DisplayAlert("Sobre o aplicativo", escola.Nome + "\n" + escola.Endereco + "\n" + escola.TextoDescritivo, "OK");
        }
    }
}
