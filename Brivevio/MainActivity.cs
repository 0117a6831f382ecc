/*
 * Android launch activity that starts crash reporting, Firebase and Xamarin.Forms, then loads the
 * shared App with this school's fixed settings from getEscola. Extras in the launch intent, as
 * sent by a push notification, decide which App constructor runs. A 'tipo' of aluno or professor
 * together with a non-null 'login' selects the overload that also receives the portal page, login
 * and login type. A 'url' extra alone only records the page in Helpers.URL_ABRIR_PUSH and still
 * loads the plain App. On stop, the chat badge of the home page held in Helpers is reset.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Firebase;
using Firebase.Iid;
using Gestor.Droid;
using Microsoft.AppCenter;
using System;
using Brivevio.Gestor.Info.Escola;
using Brivevio.Gestor.PCL;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Brivevio
{
    [Activity(Label = "Escola Modelo", MainLauncher = false, Icon = "@drawable/logo", Theme = "@style/MyTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { Intent.ActionMain }, Categories = new[] { "android.intent.category.SAMPLE_CODE" })]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        const string TAG = "MainActivity";

        // Portal page taken from a 'url' extra; stays null when none matched.
        string urlBrowser;
        // Login from the push extras; a non-null value here is what selects the overload that
        // receives the login.
        string loginPushed;
        // Set to TelaWebView when either a valid login or a valid url extra is found.
        TelaAbertura telaPrincipalSistema;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Platform.Init(this, bundle); // call this before loading any external library.

            AppCenter.Start("APPCENTER_APP_SECRET",
                 typeof(Microsoft.AppCenter.Crashes.Crashes));
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            // inicia o firebase
            FirebaseApp.InitializeApp(this);

            // Stores the device's push token for use by the shared code.
            Helpers.TOKEN = FirebaseInstanceId.Instance.Token;

            // Stays Aluno unless the extra says professor.
            TipoLogin tipo = TipoLogin.Aluno;

            if (this.Intent.Extras != null)
            {

                var dataTipo = Intent.Extras.GetString("tipo");
                if (!string.IsNullOrEmpty(dataTipo))
                {
                    // The comparison ignores case, so 'Professor' or 'ALUNO' are also accepted;
                    // any other value leaves the login unread.
                    if (dataTipo.ToLower() == "aluno" || dataTipo.ToLower() == "professor")
                    {
                        var dataLogin = Intent.Extras.GetString("login");

                        // An empty login string still passes this check; only a missing one is
                        // skipped.
                        if (dataLogin != null)
                        {
                            loginPushed = dataLogin;
                            telaPrincipalSistema = TelaAbertura.TelaWebView;
                            if (dataTipo.ToLower() == "professor")
                            {
                                tipo = TipoLogin.Professor;
                            }
                        }

                    }
                }

                // Every extra is read as a string and logged; a key matching "url" in any case
                // becomes the page to open when it is an address on the school's portal.
                foreach (string key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Android.Util.Log.Debug(TAG, "Key: {0} Value: {1}", key, value);

                    // The value must begin with the portal address plus a slash, so the bare
                    // address without a path is rejected.
                    if (key.ToUpper().Equals("URL") && value != null && value.StartsWith(getEscola().UrlService + "/"))
                    {
                        Helpers.URL_ABRIR_PUSH = value;
                        urlBrowser = value;
                        telaPrincipalSistema = TelaAbertura.TelaWebView;
                    }
                }

            }


            // Forms must be initialised before LoadApplication in either IniciaApp overload.
            global::Xamarin.Forms.Forms.Init(this, bundle);

            // A url extra without a login still ends in the plain IniciaApp call below; only
            // loginPushed chooses the overload with arguments.
            if(telaPrincipalSistema == TelaAbertura.TelaPrincipal)
            {
                IniciaApp();
            } else {
                if(loginPushed != null)
                {
                    IniciaApp(urlBrowser, loginPushed, tipo);
                } else
                {
                    IniciaApp();
                }
            }


        }

        protected override void OnResume()
        {
            base.OnResume();
            // Start is called again on every resume with the same arguments as in OnCreate.
            AppCenter.Start("APPCENTER_APP_SECRET",
                 typeof(Microsoft.AppCenter.Crashes.Crashes));
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
        }

        private void IniciaApp()
        {
            // Dados da escola
            DadosDaEscola dadosEscola = getEscola();

            LoadApplication(new App(dadosEscola));

            // Application.Current exists only after an App has been constructed, so this must
            // follow LoadApplication; it makes the window resize when the keyboard opens.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

        }

        private void IniciaApp(string urlBrowser, string login, TipoLogin tipoLogin)
        {
            // Dados da escola
            DadosDaEscola dadosEscola = getEscola();

            LoadApplication(new App(dadosEscola, urlBrowser, login, tipoLogin));

            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        // Puts the chat badge back to the counter's RetornoOriginal value; nothing happens if the
        // home page or its counter has not been created.
        protected override void OnStop()
        {
            Android.Util.Log.Verbose(TAG, "parando app", TAG);

            var home = Helpers.HOME_PAGE;

            if (home != null && home.ContadorMensagemChatUsuario != null)
            {
                home.ContadorMensagemChatUsuario.AtualizaBadge(home.ContadorMensagemChatUsuario.RetornoOriginal);
            }

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // An IllegalStateException thrown while the base class tears down is caught and
            // ignored, so destruction does not crash the app.
            try
            {
                base.OnDestroy();
            }
            catch (Java.Lang.IllegalStateException)
            {

            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Passes the result to Xamarin.Essentials so that its pending permission requests can
            // finish.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Fixed settings for this school build, including the database file name; the portal
        // address comes from the setting URL_SERVICE when it is set.
        public static DadosDaEscola getEscola()
        {
            return new DadosDaEscola()
            {
                 UrlService = System.Environment.GetEnvironmentVariable("URL_SERVICE") ?? "https://portal.escola.example/gestaoescolar", 
                 Nome = "Escola Modelo",
                 Endereco = "---",
                 TextoDescritivo = "",
                 NomeLogo = "logo.png",
                 NomeBancoDados = "Brivevio.db3",
                 TemLicensaPush = true,
                 Plataforma = "Android",
                 URLHomePage = "http://www.escola.example/"                
            };
        }


    }

}
