/*
 * Tests for the app's rules without running the app. ConfigTeste points the app's database folder
 * at one shared temp folder, and BadgeTeste records the last badge count. Both are registered with
 * DependencyService once, in the static constructor. Each test then gets its own SQLite file with
 * empty Usuario and Alerta tables. One test also starts a real PortalServer on a free port.
 */
using System;
using System.IO;
using System.Linq;
using Brivevio.Gestor.Info.Escola;
using Brivevio.Gestor.PCL;
using Brivevio.Gestor.PCL.Interfaces;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace Brivevio.Tests
{
    public class ConfigTeste : IConfig
    {
        /// <summary>
        /// Created once, when the class is first used. CreateDirectory also succeeds when the
        /// folder already exists, and every test's database file lives in this folder.
        /// </summary>
        public static readonly string Pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "brivevio-regras")).FullName;

        public string DiretorioDb { get { return Pasta; } }
    }

    public class BadgeTeste : IBadge
    {
        /// <summary>
        /// Static, so a test can read the count whatever instance DependencyService hands to the
        /// code under test; null until the first AtualizaBadge.
        /// </summary>
        public static int? Quantidade;

        public void AtualizaBadge(int quantidade) { Quantidade = quantidade; }
    }

    /// <summary>
    /// The rules the jobs rest on: Helpers' URL checks and forms, the XML readers on portal-shaped
    /// XML, the DAOs on a real SQLite file, and the chat counter's number rule.
    /// </summary>
    public class RegrasTests
    {
        const string Base = "http://127.0.0.1:9/gestaoescolar";

        static RegrasTests()
        {
            // Forms is initialized before the two registrations, and only once per run because
            // this is a static constructor.
            Xamarin.Forms.Forms.Init(null, null);
            DependencyService.Register<IConfig, ConfigTeste>();
            DependencyService.Register<IBadge, BadgeTeste>();
        }

        public RegrasTests()
        {
            // xUnit builds a new instance for each test, so each test gets a new random database
            // name, and therefore an empty database, under ConfigTeste.Pasta.
            Helpers.Escola = new DadosDaEscola { UrlService = Base, Plataforma = "Android", NomeBancoDados = Guid.NewGuid().ToString("N") + ".db3" };
            // The space in the token shows how it is encoded in the registration URL: "a b"
            // becomes "a+b".
            Helpers.TOKEN = "a b";
            // Both tables are created up front, so the DAOs below open a file that already has
            // them.
            using (var banco = new SQLiteConnection(Path.Combine(ConfigTeste.Pasta, Helpers.Escola.NomeBancoDados)))
            {
                banco.CreateTable<Usuario>();
                banco.CreateTable<Alerta>();
            }
        }

        static string Sha1(string texto)
        {
            return EasyEncryption.SHA.ComputeSHA1Hash(texto);
        }

        [Fact]
        public void GetLoginUrl_ValidaNaOrdemEMontaPorTipo()
        {
            // The checks run in a fixed order, shown by each call failing only on its first
            // problem: an empty user fails on the user, then a null password, then the Nenhum
            // access type.
            Assert.Equal("Preencha o Usuário/RM", Assert.Throws<Exception>(() => Helpers.getLoginUrl(TipoLogin.Nenhum, "", "")).Message);
            Assert.Equal("Preencha a senha", Assert.Throws<Exception>(() => Helpers.getLoginUrl(TipoLogin.Nenhum, "x", null)).Message);
            Assert.Equal("Selecione o tipo de acesso: aluno ou professor", Assert.Throws<Exception>(() => Helpers.getLoginUrl(TipoLogin.Nenhum, "x", "y")).Message);

            // The password is sent as the SHA-1 hex digest, never as plain text. Students log in
            // with ra, teachers with usuario on colaborador.ge.
            Assert.Equal(Base + "/login/aluno.ge?action=loginXML&ra=2024001&senha=" + Sha1("abc123") + "&app=1&foto=1", Helpers.getLoginUrl(TipoLogin.Aluno, "2024001", "abc123"));
            Assert.Equal(Base + "/login/colaborador.ge?action=loginXML&usuario=carla&senha=" + Sha1("giz") + "&app=1&foto=1", Helpers.getLoginUrl(TipoLogin.Professor, "carla", "giz"));
        }

        [Fact]
        public void UrlsDoUsuario_PorTipo()
        {
            var aluno = new Usuario { Tipo = TipoLogin.Aluno, Login = "2024001", Senha = "abc123" };
            var professor = new Usuario { Tipo = TipoLogin.Professor, Login = "carla", Senha = "giz" };

            Assert.Equal(Base + "/aluno/loginAuto.faces?ra=2024001&senhaCodificada=" + Sha1("abc123") + "&app=1", Helpers.getHomeUrl(aluno));
            Assert.Equal(Base + "/admin?usuario=carla&senhaCodificada=" + Sha1("giz") + "&app=1", Helpers.getHomeUrl(professor));
            // The student's chat URL adds destino=chat to the auto-login page. The teacher's goes
            // to /admin/chat with an empty destino.
            Assert.Equal(Base + "/aluno/loginAuto.faces?ra=2024001&senhaCodificada=" + Sha1("abc123") + "&destino=chat&app=1", Helpers.getChatUrl(aluno));
            Assert.Equal(Base + "/admin/chat?usuario=carla&senhaCodificada=" + Sha1("giz") + "&destino=&app=1", Helpers.getChatUrl(professor));
            Assert.Throws<Exception>(() => Helpers.getHomeUrl(null));
            Assert.Throws<Exception>(() => Helpers.getChatUrl(null));

            // Registration also carries the device token and the school's Plataforma value.
            Assert.Equal(Base + "/login/colaborador.ge?action=registerMobile&usuario=carla&senha=" + Sha1("giz") + "&token=a+b&plataforma=Android", Helpers.getUrlRegistration(professor));
            Assert.Contains("/login/aluno.ge?action=unregisterMobile&ra=2024001&", Helpers.getUrlUnRegistration(aluno));
            Assert.Contains("/login/aluno.ge?action=listNotificacoes&ra=2024001&", Helpers.getUrlAvisos(aluno));
            // Unlike the other URLs, the chat count URL ends at the password with no app=1.
            Assert.Equal(Base + "/login/aluno.ge?action=countMensagensChat&ra=2024001&senha=" + Sha1("abc123"), Helpers.GetQtdMensagemChatPorUsuario(aluno));
        }

        [Fact]
        public void XmlDoPortal_LoginEAvisos()
        {
            // Uses the same element names as PortalServer.LoginXml writes. The foto text is
            // expected back as a byte array, and an absent errorMessage as null.
            var login = Helpers.xmlDeserializer_Login("<login><authenticated>true</authenticated><completeName>Ana Souza</completeName><qtdMensagemChat>NAO_USA</qtdMensagemChat><responsavel>true</responsavel><foto>AQID</foto></login>");
            Assert.True(login.authenticated);
            Assert.Equal("Ana Souza", login.completeName);
            Assert.Equal("NAO_USA", login.qtdMensagemChat);
            Assert.True(login.responsavel);
            Assert.Equal(new byte[] { 1, 2, 3 }, login.foto);
            Assert.Null(login.errorMessage);

            login = Helpers.xmlDeserializer_Login("<login><authenticated>false</authenticated><errorMessage>Usuário ou senha inválidos</errorMessage></login>");
            Assert.False(login.authenticated);
            Assert.Equal("Usuário ou senha inválidos", login.errorMessage);

            // The second Notificacao has no URL element, and the test expects its URL to come back
            // null. DataHora uses the sortable "s" format that the portal writes.
            var avisos = Helpers.xmlDeserializer_Avisos("<Notificacoes><Notificacao><Titulo>T</Titulo><Mensagem>M</Mensagem><DataHora>2026-12-10T19:00:00</DataHora><URL>http://x/a</URL></Notificacao><Notificacao><Titulo>U</Titulo></Notificacao></Notificacoes>");
            Assert.Equal(2, avisos.Count);
            Assert.Equal(new DateTime(2026, 12, 10, 19, 0, 0), avisos[0].DataHora);
            Assert.Equal("http://x/a", avisos[0].URL);
            Assert.Null(avisos[1].URL);
            Assert.Empty(Helpers.xmlDeserializer_Avisos("<Notificacoes />"));
            // XML whose root is not Notificacoes, such as an HTML error page, must throw instead
            // of giving an empty list.
            Assert.ThrowsAny<Exception>(() => Helpers.xmlDeserializer_Avisos("<html>erro</html>"));
        }

        [Fact]
        public void UsuarioDao_MesmaContaAtualizaEUltimoLogin()
        {
            using (var dao = new UsuarioDao())
            {
                dao.Insert(new Usuario { Tipo = TipoLogin.Professor, Login = "carla", NomeUsuario = "Carla", Senha = "giz2025" });
                // Same type and a login differing only in case: the test expects the first row to
                // be updated, taking the new login casing, name and password, rather than a second
                // row being added.
                dao.Insert(new Usuario { Tipo = TipoLogin.Professor, Login = "CARLA", NomeUsuario = "Carla Mendes", Senha = "giz2026" });
                // The same login with another type is a separate account, so five inserts leave
                // four rows, listed in insertion order: CARLA, carla, 2024001, 2024001.
                dao.Insert(new Usuario { Tipo = TipoLogin.Aluno, Login = "carla", NomeUsuario = "Carla aluna" });
                dao.Insert(new Usuario { Tipo = TipoLogin.Aluno, Login = "2024001", NomeUsuario = "Ana" });
                dao.Insert(new Usuario { Tipo = TipoLogin.Professor, Login = "2024001", NomeUsuario = "Ana professora" });

                var todos = dao.ListarTodos();
                Assert.Equal(new[] { "CARLA", "carla", "2024001", "2024001" }, todos.Select(u => u.Login));
                Assert.Equal("Carla Mendes", todos[0].NomeUsuario);
                Assert.Equal("giz2026", todos[0].Senha);

                // Marks the third row (the student 2024001) as last logged in; the next check
                // expects exactly that one row flagged, and ResetaLogados then clears the flag on
                // every row.
                dao.SetUltimoLogin(todos[2]);
                Assert.Equal(new[] { todos[2].UsuarioId }, dao.ListarTodos().Where(u => u.UltimoUsuarioLogado).Select(u => u.UsuarioId));
                dao.ResetaLogados();
                Assert.DoesNotContain(dao.ListarTodos(), u => u.UltimoUsuarioLogado);
            }
        }

        [Fact]
        public void AlertaDao_SemDuplicadosEPorDestinatario()
        {
            // ListarTodos returns only alerts whose Destinatario is Helpers.UsuarioLogado.Login,
            // so changing that login changes what the same DAO lists.
            Helpers.UsuarioLogado = new Usuario { Login = "2024001" };
            var dao = new AlertaDao();
            dao.Insert(new Alerta { Titulo = "T", Texto = "M", Destinatario = "2024001" });
            // The same title and text for a different recipient is kept as its own alert: 2024001
            // sees T and T3, and carla sees T and T2.
            dao.Insert(new Alerta { Titulo = "T", Texto = "M", Destinatario = "carla" });
            dao.Insert(new Alerta { Titulo = "T2", Texto = "M", Destinatario = "carla" });
            dao.Insert(new Alerta { Titulo = "T3", Texto = "M", Destinatario = "2024001" });
            Assert.Equal(new[] { "T", "T3" }, dao.ListarTodos().Select(a => a.Titulo));
            Helpers.UsuarioLogado.Login = "carla";
            Assert.Equal(new[] { "T", "T2" }, dao.ListarTodos().Select(a => a.Titulo));
            Helpers.UsuarioLogado.Login = "2024001";
            dao.DeleteById(0);

            // The count of 2 afterwards shows that neither DeleteById(0) nor deleting carla's
            // alerts removed any of 2024001's.
            dao.DeleteAll(new Usuario { Login = "carla" });
            Assert.Equal(2, dao.ListarTodos().Count);
            // With no user given, DeleteAll leaves the logged-in user with no alerts.
            dao.DeleteAll();
            Assert.Empty(dao.ListarTodos());
            dao.Dispose();
        }

        [Fact]
        public async System.Threading.Tasks.Task ChamadasAoPortal_ContadorEAcessoNegado()
        {
            using (var portal = new Portal.PortalServer(Path.Combine(AppContext.BaseDirectory, "portal.json"), ComPortal.PortaLivre()))
            {
                portal.Start();
                // Helpers.Escola is rebuilt for every test, so pointing it at this portal does not
                // affect the other tests.
                Helpers.Escola.UrlService = portal.UrlService;
                var contador = new ContadorMensagemChatUsuario(new Usuario { Tipo = TipoLogin.Professor, Login = "carla", Senha = "giz2026" });
                // A Usuario created without QtdMensagemChat gives a null RetornoOriginal until
                // Inicializa fetches the count from the portal.
                Assert.Null(contador.RetornoOriginal);
                await contador.Inicializa();
                // The portal answers NAO_USA for an account whose Chat is null.
                Assert.Equal("NAO_USA", contador.RetornoOriginal);

                // With a wrong password the portal finds no account and answers 403 "Acesso
                // negado", which getWebString must raise as HttpRequestException carrying
                // StatusCode Forbidden.
                var erro = await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => Brivevio.Gestor.ServiceHelper.HttpRequestHelper.getWebString(
                    Helpers.getUrlAvisos(new Usuario { Tipo = TipoLogin.Aluno, Login = "2024001", Senha = "errada" })));
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, erro.StatusCode);
            }
        }

        [Fact]
        public void ContadorMensagemChat_BadgeSoComNumero()
        {
            // The constructor copies the user's QtdMensagemChat into RetornoOriginal without any
            // portal call.
            var contador = new ContadorMensagemChatUsuario(new Usuario { QtdMensagemChat = "3" });
            Assert.Equal("3", contador.RetornoOriginal);
            contador.AtualizaBadge(contador.RetornoOriginal);
            Assert.Equal(3, BadgeTeste.Quantidade);
            // Any value that is not a number, such as NAO_USA or null, sets the badge to 0 instead
            // of failing.
            contador.AtualizaBadge("NAO_USA");
            Assert.Equal(0, BadgeTeste.Quantidade);
            contador.AtualizaBadge(null);
            Assert.Equal(0, BadgeTeste.Quantidade);
        }
    }
}
