/*
 * Side menu page that lists every stored user account with photo, name and Matricula, with two
 * buttons below for "about" and account management. The list is rebuilt from a fresh UsuarioDao
 * query each time the page appears or Refresh is called. Outside Windows platforms a header shows
 * the logo and the school name and description from Helpers.Escola. The buttons only raise the
 * page's two events, so the hosting page decides what each click does, and ListView is exposed so
 * callers can react to a selected account.
 */
namespace Gestor
{
    using ImageCircle.Forms.Plugin.Abstractions;
    using System;
    using System.Collections.Generic;
    using Brivevio.Gestor.PCL;
    using Xamarin.Forms;
    
    public class MasterPageCS : ContentPage
    {
        /// <summary>
        /// Created in the constructor and reused for the page's lifetime; Refresh only swaps its
        /// ItemsSource, so the header and template stay in place.
        /// </summary>
        private ListView listView;

        /// <summary>
        /// Método Responsável por pegar as informações do Usuário e converte em um item paraa Menu MasterPage
        /// </summary>
        /// <returns></returns>
        private List<MasterPageItem> RefreshList()
        {
            // One item per stored user, in the order ListarTodos returns them; an empty store
            // yields an empty menu with only the header and buttons.
            var masterPageItems = new List<MasterPageItem>();

            UsuarioDao udao = new UsuarioDao();
            foreach (var user in udao.ListarTodos())
            {
                // UsuariosLogado keeps the whole user so the Matricula label can bind through it
                // and selection handlers can get the account back.
                masterPageItems.Add(new MasterPageItem
                {
                    Title = user.NomeUsuario,
                    UsuariosLogado = user,
                    IconSource = user.Foto
                });
            }
            udao.Dispose(); //Fecha Conexão do Banco de Dados
            return masterPageItems;
        }


        /// <summary>
        /// Both delegates take no arguments, so subscribers learn only which button was pressed.
        /// </summary>
        public delegate void OnGerenciarContasCliked();
        public delegate void OnSobreClicked();

        public event OnGerenciarContasCliked OnGerenciarClicked;
        public event OnSobreClicked SobreClicked;

        /// <summary>
        /// Reloading on every appearance picks up accounts that were added or removed while the
        /// menu was hidden.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Refresh();
        }

        /// <summary>
        /// Método resposável por atualizar o Menu
        /// </summary>
        public void Refresh()
        {
            // A new list object is assigned each time because a plain List does not notify the
            // view of changes.
            listView.ItemsSource = RefreshList();
        }

        public ListView ListView { get { return listView; } }

        /// <summary>
        /// Inicializa o Menu lateral esquerdo do Aplicativo
        /// </summary>
        public MasterPageCS()
        {
            //Inicilaza a Lista 
            listView = new ListView
            {
                BackgroundColor = Color.White,

                HasUnevenRows = true,
                RowHeight = Device.OnPlatform<int>(80, 150, 100),
                ItemTemplate = new DataTemplate(() =>
                {

                    // The template lambda runs once per created cell, so each row gets its own
                    // controls.
                    var stackItem = new StackLayout()
                    {
                        Margin = new Thickness(5, 10),
                        Orientation = StackOrientation.Horizontal
                    };


                    var icon = new CircleImage
                    {
                        WidthRequest = 60,
                        HeightRequest = 60,
                        Aspect = Aspect.AspectFill,
                        Margin = new Thickness(5, 5, 0, 0),
                    }; //Imagem

                    // IconSource holds the user's photo as bytes, and the converter turns them
                    // into an image source for the circle image.
                    icon.SetBinding(Image.SourceProperty, "IconSource", converter: new ByteArrayToImageSourceConverter());


                    var label = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    };//Nome do Usuário da conta

                    label.SetBinding(Label.TextProperty, "Title");

                    label.TextColor = Color.Black;

                    var labelMatricula = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };
                    // The binding path goes through the item's UsuariosLogado to the user's
                    // Matricula.
                    labelMatricula.SetBinding(Label.TextProperty, "UsuariosLogado.Matricula");

                    labelMatricula.TextColor = Color.Black;

                    //Monta os itens na tela
                    labelMatricula.VerticalTextAlignment = TextAlignment.End;
                    label.VerticalOptions = LayoutOptions.EndAndExpand;
                    label.HorizontalOptions = LayoutOptions.Center;
                    label.Margin = new Thickness(5, 0, 0, 0);
                    labelMatricula.Margin = new Thickness(0, 5, 0, 0);

                    stackItem.Children.Add(icon);

                    var stackLayoutNome = new StackLayout();
                    stackLayoutNome.Children.Add(label);
                    stackLayoutNome.Children.Add(labelMatricula);

                    stackItem.Children.Add(stackLayoutNome);

                    return new ViewCell
                    {
                        View = stackItem,
                    };
                }),
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.Gray
            };

            // The school header is skipped on Windows and WinPhone, so there the list starts
            // directly with the accounts.
            if (Device.OS != TargetPlatform.Windows && Device.OS != TargetPlatform.WinPhone)
            {
                var stackPai = new StackLayout
                {
                    Padding = Device.OnPlatform(new Thickness(0, 30), new Thickness(0, 20), new Thickness(0, 20)),
                    Orientation = StackOrientation.Horizontal,

                }; //Container Pai
                var imageEscola = new Image
                {
                    Source = ImageSource.FromFile("logo.png"),
                    WidthRequest = 70,
                    HeightRequest = 80,
                    HorizontalOptions = LayoutOptions.Start,
                }; //Imagem da Escola

                // Helpers.Escola must already be set when this page is built, as both App
                // constructors do before creating their first page.
                Label labelNomeEscola = new Label() { Text = Helpers.Escola.Nome, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                Label labelDescricao = new Label() { Text = Helpers.Escola.TextoDescritivo, TextColor = Color.Red, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };

                StackLayout stackEscola = new StackLayout() { Orientation = StackOrientation.Vertical };
                stackEscola.Children.Add(labelNomeEscola);
                stackEscola.Children.Add(labelDescricao);

                stackPai.Children.Add(imageEscola);
                stackPai.Children.Add(stackEscola);

                listView.Header = stackPai;
            }

            this.Title = "Menu";

            var buttonSobre = new Button
            {
                Text = "Sobre o aplicativo",
                HorizontalOptions = LayoutOptions.FillAndExpand, //Pegar espaço disponível
                BackgroundColor = Color.FromHex("#0b59b2"),
                TextColor = Color.White,
            };
            // The null check makes a click with no subscriber do nothing instead of throwing.
            buttonSobre.Clicked += (object sender, EventArgs e) =>
            {
                if (SobreClicked != null)
                {
                    SobreClicked();
                }
            };

            var buttonGerenciar = new Button
            {
                Text = "Gerenciar Contas",
                HorizontalOptions = LayoutOptions.FillAndExpand, //Pegar espaço disponível
                BackgroundColor = Color.FromHex("#008c43"),
                TextColor = Color.White,
            };
            // Same pattern as the about button: the click is forwarded only if something
            // subscribed to OnGerenciarClicked.
            buttonGerenciar.Clicked += (object sender, EventArgs e) =>
            {
                if (OnGerenciarClicked != null)
                {
                    OnGerenciarClicked();
                }
            };

            // The list expands to fill the height, which keeps both buttons at the bottom in the
            // order about, then manage accounts.
            var stackContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    listView,
                    buttonSobre,
                    buttonGerenciar
                }
            };

            this.Content = stackContainer;


        }
    }
}
