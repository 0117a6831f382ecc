/*
 * Shows the stored user accounts and lets the user add or remove one. The list is reloaded from
 * UsuarioDao whenever the page appears and after each deletion attempt. Removing an account asks
 * for confirmation, then calls an unregistration URL over HTTP. Only if that call succeeds are the
 * user and its alerts deleted locally, ContaDeletada raised and the modal closed.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brivevio.Gestor.PCL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GerenciaContasPage : ContentPage
    {

        public delegate void OnContaDeleted(DeletaContaEventArgs e);
        /// <summary>
        /// Raised after a successful deletion, carrying the removed user, so other pages can react.
        /// </summary>
        public event OnContaDeleted ContaDeletada;
        public GerenciaContasPage()
        {

            InitializeComponent();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading here means accounts added through the modal LoginPage appear once that
            // modal closes and this page shows again.
            RefreshList();

        }


        /// <summary>
        /// Each call replaces ItemsSource with a freshly read list rather than editing the current
        /// one.
        /// </summary>
        private void RefreshList()
        {
            UsuarioDao dao = new UsuarioDao();
            var listaUsuario = dao.ListarTodos();
            this.lstContas.ItemsSource = listaUsuario;
            dao.Dispose();
        }

        private async void btnExcluir_Clicked(object sender, EventArgs e)
        {

        }

        private async void btnAdicionar_Contas(object sender, EventArgs e)
        {

            await Navigation.PushModalAsync(new LoginPage(true));
        }

        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {

            await Navigation.PopModalAsync(true);
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a tapped row from staying highlighted and lets the same
            // row be tapped again.
            lstContas.SelectedItem = null;
        }

        private async void menuExcluir_Clicked(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);

            // The menu item's CommandParameter must hold the user's id as an int, or this cast
            // throws.
            int idUsuario = (int)mi.CommandParameter;

            using (UsuarioDao dao = new UsuarioDao())
            {

                Brivevio.Gestor.PCL.Usuario usuario = (from a in dao.ListarTodos()
                                          where a.UsuarioId == idUsuario
                                          select a).FirstOrDefault();
                if (usuario == null)
                {
                    throw new Exception("Usuário Inválido");
                }




                if (await DisplayAlert("Pergunta", "Deseja realmente excluir o usuário: " + usuario.NomeUsuario + " ?", "Sim", "Não"))
                {
                    wait.IsVisible = true;
                    try
                    {


                        // The server call runs before any local deletion, so if it fails the
                        // account stays stored and control goes to the catch block.
                        await Brivevio.Gestor.ServiceHelper.HttpRequestHelper.getWebString(Helpers.getUrlUnRegistration(usuario));

                        dao.Delete(usuario);
                        AlertaDao alertaDao = new AlertaDao();
                        alertaDao.DeleteAll(usuario);

                        alertaDao.Dispose();

                        wait.IsVisible = false;
                        RefreshList();

                        if (ContaDeletada != null)
                        {
                            ContaDeletada(new DeletaContaEventArgs() { UsuarioDeletado = usuario });
                        }
                        // This page closes itself after a deletion succeeds.
                        await Navigation.PopModalAsync(true);

                    }
                    catch (Exception ex)
                    {
                        // The error message is shown, and the list is reloaded so it matches what
                        // is still stored.
                        await DisplayAlert("Aviso", "Aconteceu um erro : " + ex.Message, "Ok");
                        wait.IsVisible = false;

                        RefreshList();
                    }

                }
                dao.Dispose();
            }
        }
    }
}
