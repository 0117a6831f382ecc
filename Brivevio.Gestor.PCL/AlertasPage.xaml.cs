/*
 * Shows the logged-in user's alerts, downloaded from the web each time the page appears or the
 * list is pulled down, and lets the user read, remove or follow an alert's link. Refresh fetches
 * and parses the notice XML, then on the main thread builds Alerta objects for the list, and
 * UpdateUI switches between the list and the empty-state frame. Removal goes through a short-lived
 * AlertaDao on the local database and then calls Refresh. Choosing "Mais infos" on an alert with a
 * URL raises AbrirLinkClicado and then pops the page.
 */
using Brivevio.Gestor.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Brivevio.Gestor.Info;

namespace Brivevio.Gestor.PCL
{
    public partial class AlertasPage : ContentPage
    {
        public AlertasPage()
        {
            InitializeComponent();

            Title = "Todos Alertas";
        }

        /// <summary>
        /// Subscribers receive the alert's URL; the event fires only after the user picks "Mais
        /// infos".
        /// </summary>
        public delegate void OnAbrirLink(AbrirLinkEventArgs e);
        public event OnAbrirLink AbrirLinkClicado;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Refresh();
        }

        void Handle_Refreshing(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Async void, so every failure must be caught inside; the title reads "Aguarde..." while
        /// the download is pending.
        /// </summary>
        async void Refresh()
        {
            List<Notificacao> listaAvisos;
            try
            {
                Title = "Aguarde...";
                string aviso = await HttpRequestHelper.getWebString(Helpers.getUrlAvisos(Helpers.UsuarioLogado));

                // Any failure in download or parsing lands in the catch below, which shows the
                // message and stops the pull spinner.
                listaAvisos = Helpers.xmlDeserializer_Avisos(aviso);
                // The list and title are touched only on the main thread, after parsing has
                // succeeded.
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<Alerta> alArray = new List<Alerta>();
                    foreach (Notificacao temp in listaAvisos)
                    {
                        // These objects are built only for display: AlertaID and Destinatario keep
                        // their defaults.
                        alArray.Add(new Alerta() { Titulo = temp.Titulo, Texto = temp.Mensagem, RecebidoEm = temp.DataHora, urlParametro = temp.URL });
                    }

                    // For example, three notices give "Alertas (3)" and none gives "Sem alertas".
                    Title = (alArray.Count > 0 ? "Alertas (" + alArray.Count + ")" : "Sem alertas");
                    lstNotificacoes.ItemsSource = alArray;
                    UpdateUI();

                });
            }
            catch (Exception erro)
            {
                lstNotificacoes.IsRefreshing = false;
                Title = "Todos Alertas";
                await DisplayAlert("Aviso", "Aconteceu um erro : " + erro.Message, "Ok");
            }
        }

        void UpdateUI()
        {
            // The cast holds because Refresh assigns a List<Alerta> before calling this; an empty
            // list shows frameSemAvisos.
            lstNotificacoes.IsVisible = ((List<Alerta>)lstNotificacoes.ItemsSource).Count > 0;
            frameSemAvisos.IsVisible = !lstNotificacoes.IsVisible;
            // Ends the pull-to-refresh spinner on success, as the catch in Refresh does on
            // failure.
            lstNotificacoes.IsRefreshing = false;
        }


        private async void btnRemoverAlerta(object sender, EventArgs e)
        {
            var menuitem = (MenuItem)sender;
            if (menuitem == null)
                return;

            // CommandParameter must hold a boxed int, or this cast throws.
            var idAlerta = (int)menuitem.CommandParameter;
            var opcao = await DisplayAlert("Pergunta", "Deseja remover o alerta selecionado?", "Sim", "Não");
            if (opcao == true)
            {
                // The DAO is disposed before Refresh, so its connection is closed when the list
                // reloads.
                var alertaDAO = new AlertaDao();
                alertaDAO.DeleteById(idAlerta);
                alertaDAO.Dispose();
                Refresh();
            }
        }

        private async void btnRemoverTodosAlertas(object sender, EventArgs e)
        {
            var opcao = await DisplayAlert("Pergunta", "Deseja remover todos os alertas?", "Sim", "Não");
            if (opcao == true)
            {
                var alertaDAO = new AlertaDao();
                alertaDAO.DeleteAll();
                alertaDAO.Dispose();
                Refresh();
            }
        }

        private async void listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = (Alerta)e.SelectedItem;
            if (selectedItem != null)
            {
                bool opcao = false;
                // Only alerts with a URL get the two-button dialog, whose first button returns
                // true; otherwise opcao stays false.
                if (!string.IsNullOrEmpty(selectedItem.urlParametro))
                {
                    opcao = await DisplayAlert("Detalhes", selectedItem.Texto, "Mais infos", "OK");
                }
                else
                {
                    await DisplayAlert("Detalhes", selectedItem.Texto, "OK");
                }

                // true = sim, false = não

                if (opcao == true)
                {
                    // Sim
                    if (AbrirLinkClicado != null)
                    {
                        AbrirLinkClicado(new AbrirLinkEventArgs { UrlAbrir = selectedItem.urlParametro });
                    }
                    // After notifying subscribers, the page removes itself with animation.
                    await Navigation.PopAsync(true);
                }
            }

            // Clearing the selection lets the same item be tapped again; the resulting
            // null-selection event is skipped by the check above.
            lstNotificacoes.SelectedItem = null;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Leaving the page by any route also pops it from the navigation stack, unless it is
            // no longer on top of it.
            if (this.Navigation.NavigationStack.LastOrDefault() == this)
                this.Navigation.PopAsync();
        }

    }
}
