/*
 * Shows a modal page that loads the server's cadastrarSenha form, built from
 * Helpers.Escola.UrlService, into a web view. A wait indicator and the title "Aguarde..." stay up
 * until a navigation completes, then the title becomes "Esqueci a Senha". A button closes the
 * modal.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brivevio.Gestor.PCL.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EsqueciSenhaPage : ContentPage
    {
        public EsqueciSenhaPage()
        {
            InitializeComponent();

            wait.IsVisible = true;
            this.Title = "Aguarde...";

            webEsqueciSenha.Source = Helpers.Escola.UrlService + "/faces/aluno/cadastrarSenha.xhtml";
            webEsqueciSenha.Navigated += WebEsqueciSenha_Navigated;
        }
        /// <summary>
        /// Runs after every completed navigation, not only the first, so the title and indicator
        /// are reset after each page load inside the form.
        /// </summary>
        private void WebEsqueciSenha_Navigated(object sender, WebNavigatedEventArgs e)
        {
            this.Title = "Esqueci a Senha";

            wait.IsVisible = false;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
