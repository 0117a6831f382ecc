/*
 * Shows a chat web page in a WebView whose address is rebuilt from the logged-in user each time
 * the page appears, and clears it when the page goes away. Navigation handlers send download links
 * to the system and check each loaded page's state marker so an ended session reopens the login
 * modal.
 */
using System;
using System.Linq;

#region Using Directives

using Brivevio.Gestor.PCL.Util;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace Brivevio.Gestor.PCL
{
    public partial class ChatViewPage : ContentPage
    {
        /// <summary>
        /// Runs after each page load finishes. The page marks its state in a meta tag named
        /// "brivevio_pagina"; a value containing "login", "expirada" or "errorpage" in any case
        /// sends the user to the login screen.
        /// </summary>
        private async void Web_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Read before the script call, so the login page gets the user who was logged in when
            // this load finished.
            var usuario = Helpers.UsuarioLogado;

            try
            {
                var script = "document.querySelector('meta[name=\"brivevio_pagina\"]').content";
                var resultado = await web.EvaluateJavaScriptAsync(script);
                if (!string.IsNullOrEmpty(resultado))
                    if (resultado.ToLower().Contains("login")
                        || resultado.ToLower().Contains("expirada")
                        || resultado.ToLower().Contains("errorpage"))
                    {
                        // The WebView is switched to a local notice before the login modal is
                        // pushed over it.
                        var source = new HtmlWebViewSource();
                        source.Html = @"<html><body>
							  <p>Sessão expirada. Por favor, aguarde...</p>
							  </body></html>";

                        web.Source = source;

                        var login = new LoginPage(usuario, LoginForm.MENSAGENS);
                        await Navigation.PushModalAsync(login);
                    }

                return;
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Runs whether the marker check succeeds, finds nothing or throws.
                IsBusy = false;
            }
        }

        private void Web_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Only absolute URLs are checked; one carrying the downloadDevice pair is opened
            // outside the app and the in-page navigation is cancelled.
            if (Uri.IsWellFormedUriString(e.Url, UriKind.Absolute))
                if (e.Url.Contains("downloadDevice=downloadDevice"))
                {
                    Device.OpenUri(new Uri(e.Url));
                    e.Cancel = true;
                }
        }

        public ChatViewPage()
        {
            InitializeComponent();
            Title = "Mensagem";

            web.Navigating += Web_Navigating;
            web.Navigated += Web_Navigated;
            // Replaces the XAML StackLayout, dropping the activity indicator.
            Content = web;
        }

        public async void Refresh()
        {
            web.Source = Helpers.getChatUrl(Helpers.UsuarioLogado);
        }

        protected override void OnAppearing()
        {
            // Reloads the chat URL on every appearance, which in turn triggers the Navigated
            // check.
            Refresh();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Leaving blanks the WebView; the home toolbar is rebuilt only when a home page is
            // set.
            web.Source = "about:page";
            var home = Helpers.HOME_PAGE;
            if (home != null)
                home.ReconstroiToolbar();

            base.OnDisappearing();
        }
    }
}
