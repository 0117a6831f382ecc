/*
 * Drives the app with scripted screen commands and checks three things: the rendered screen text,
 * the portal's per-account token and notification lists, and the logins saved in the local SQLite
 * database. Conta reads the portal side of an account and Contas reads the saved logins. Many
 * tests log in once with Entra, so a later Abre starts on the saved account. Some dispose or
 * restart the portal mid-test to reach the error and re-login paths. Contas reads only the
 * database under Home, so logins made with the "outro" folder are not counted there.
 */
using System.IO;
using System.Linq;
using Brivevio.Gestor.PCL;
using Portal;
using SQLite;
using Xunit;

namespace Brivevio.Tests
{
    /// <summary>
    /// One test for each of the app's jobs, through MainActivity on the device stand-in, then the
    /// error paths that the jobs rest on.
    /// </summary>
    public class TrabalhosTests : ComPortal
    {
        /// <summary>
        /// Single throws unless exactly one portal account has this login, so a wrong login in a
        /// test fails at once.
        /// </summary>
        Conta Conta(string login)
        {
            return Portal.Contas.Single(c => c.Login == login);
        }

        string[] Contas()
        {
            // The connection is disposed after each read, so the file is not left open between
            // checks.
            using (var banco = new SQLiteConnection(Path.Combine(Home, "Documents", "Brivevio.db3")))
                return banco.Table<Usuario>().ToList().Select(u => u.Login).ToArray();
        }

        [Fact]
        public void Inicio_MostraOLoginComAsTabelasCriadas()
        {
            using (var aparelho = Abre())
            {
                // The picker indexes shown here are the first argument Entra takes: 0 for
                // professor, 1 for student.
                Assert.Contains("picker drpTipoAcesso (Selecione um acesso): 0:PROFESSOR 1:ALUNO", aparelho.Tela);
                Assert.Contains("button [Entrar]", aparelho.Tela);
            }
            // Only showing the login screen saves no account, but the Usuario query must still
            // succeed, which needs the table to exist.
            Assert.Empty(Contas());
        }

        [Fact]
        public void Entrar_AlunoEProfessor()
        {
            var tela = Entra(1, "2024001", "abc123");
            Assert.Contains("== Olá, Ana Souza", tela);
            Assert.Contains("toolbar: [chat_feed.png] [alertas.png]", tela);
            Assert.Contains("Bem-vindo, Ana Souza!", tela);
            // A successful login registers exactly one token on the portal account and saves the
            // login locally.
            Assert.Single(Conta("2024001").Tokens);
            Assert.Equal(new[] { "2024001" }, Contas());

            // Uses the "outro" home, so the student's saved account is not opened instead of the
            // login screen.
            tela = Entra(0, "carla", "giz2026", Path.Combine(Home, "outro"));
            Assert.Contains("== Olá, Carla Mendes", tela);
            Assert.Contains("web: " + UrlService + "/admin?usuario=carla", tela);
            Assert.Single(Conta("carla").Tokens);
        }

        [Fact]
        public void Entrar_MensagensDeErro()
        {
            using (var aparelho = Abre())
            {
                // All four steps share one screen. Each "tap OK" closes the previous alert, and
                // the fields keep their earlier values. A bare "type" clears a field, so each step
                // breaks one check: access type, then password, then user, then credentials.
                Assert.Contains("alert: Erro: : Selecione o tipo de acesso: aluno ou professor", aparelho.Comando("type txtUsuario 2024001", "type txtSenha abc123", "tap Entrar"));
                Assert.Contains("alert: Erro: : Preencha a senha", aparelho.Comando("tap OK", "pick drpTipoAcesso 1", "type txtSenha", "tap Entrar"));
                Assert.Contains("alert: Erro: : Preencha o Usuário/RM", aparelho.Comando("tap OK", "type txtUsuario", "tap Entrar"));
                Assert.Contains("alert: Aviso: Usuário ou senha inválidos", aparelho.Comando("tap OK", "type txtUsuario 2024001", "type txtSenha errada", "tap Entrar"));
            }
            // No failed attempt saves an account or registers a token.
            Assert.Empty(Contas());
            Assert.Empty(Conta("2024001").Tokens);
        }

        [Fact]
        public void EntrarAutomatico_AUltimaContaEntraSozinha()
        {
            // The saved account makes the next open skip the login screen.
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
                Assert.Contains("== Olá, Ana Souza", aparelho.Tela);
        }

        [Fact]
        public void Notificacao_AbreAUrlDaContaSalvaOuOLogin()
        {
            Entra(0, "carla", "giz2026");
            // When the extras name a saved account, the url they carry is opened on that account's
            // home.
            using (var aparelho = Abre("tipo=professor", "login=carla", "url=" + UrlService + "/avisos/conselho"))
            {
                Assert.Contains("== Olá, Carla Mendes", aparelho.Tela);
                Assert.Contains("web: " + UrlService + "/avisos/conselho", aparelho.Tela);
            }
            // A url outside UrlService is not opened; the account's admin page is shown instead.
            using (var aparelho = Abre("tipo=professor", "login=carla", "url=http://127.0.0.1:1/outro"))
                Assert.Contains("web: " + UrlService + "/admin?usuario=carla", aparelho.Tela);
            // Under a home with no saved account, the notification falls back to the login screen.
            using (var aparelho = new Aparelho(Path.Combine(Home, "outro"), UrlService, "tipo=aluno", "login=2024001", "url=" + UrlService + "/avisos/reuniao"))
                Assert.Contains("button [Entrar]", aparelho.Tela);
        }

        [Fact]
        public void EsqueciASenha_MostraARecuperacaoECancela()
        {
            using (var aparelho = Abre())
            {
                var tela = aparelho.Comando("tap Esqueci a senha");
                Assert.Contains("== Esqueci a Senha", tela);
                Assert.Contains("web: " + UrlService + "/faces/aluno/cadastrarSenha.xhtml", tela);
                // Cancel returns to the login screen, where this button appears.
                Assert.Contains("button [Ainda não sou aluno]", aparelho.Comando("tap Cancelar"));
            }
        }

        [Fact]
        public void AindaNaoSouAluno_AbreOSiteNoNavegador()
        {
            using (var aparelho = Abre())
                Assert.Contains("browser: http://www.escola.example/", aparelho.Comando("tap Ainda não sou aluno"));
        }

        [Fact]
        public void Home_DownloadNoNavegadorESessaoExpiradaEntraDeNovo()
        {
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
            {
                // Link 2 is a download. It goes to the external browser with downloadDevice
                // appended, while the in-app view shows loginAuto.faces.
                var tela = aparelho.Comando("link 2");
                Assert.Contains("browser: " + UrlService + "/download?arquivo=calendario.pdf&downloadDevice=downloadDevice", tela);
                Assert.Contains("web: " + UrlService + "/aluno/loginAuto.faces", tela);

                // The restarted portal has no tokens, so the saved session is expired. Link 1 must
                // then bring the user back to the home page without a new token being registered.
                Portal.Dispose();
                IniciaPortal();
                Assert.Empty(Conta("2024001").Tokens);
                tela = aparelho.Comando("link 1");
                Assert.Contains("== Olá, Ana Souza", tela);
                Assert.Contains("Bem-vindo, Ana Souza!", tela);
                Assert.Empty(Conta("2024001").Tokens);
            }
        }

        [Fact]
        public void Alertas_ListaDetalhesEMaisInfos()
        {
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
            {
                var tela = aparelho.Comando("tap alertas.png");
                Assert.Contains("== Alertas (2)", tela);
                // The list shows title, message and date. A long message, as in row 2, is cut with
                // "..." and shown in full only in its detail.
                Assert.Contains("row 1: Reunião de pais | A reunião de pais e mestres será na sexta-feira, às 19h, no auditório. | 10/12/2026 19:00", tela);
                Assert.Contains("row 2: Prova de matemática | A prova de matemática do quarto bimestre será na segunda-feira. Estudem os capítulos sete, oito e ... |", tela);

                tela = aparelho.Comando("row 2");
                Assert.Contains("Estudem os capítulos sete, oito e nove do livro, e tragam calculadora.", tela);
                Assert.Contains("buttons: [OK]", tela);
                // Only row 1's alert offers "Mais infos"; row 2 has just OK.
                Assert.Contains("buttons: [Mais infos] [OK]", aparelho.Comando("tap OK", "row 1"));

                tela = aparelho.Comando("tap Mais infos");
                Assert.Contains("== Olá, Ana Souza", tela);
                Assert.Contains("web: " + UrlService + "/avisos/reuniao", tela);
            }
        }

        [Fact]
        public void Alertas_VaziaPuxarEErroDoPortal()
        {
            using (var aparelho = new Aparelho(Path.Combine(Home, "outro"), UrlService))
            {
                // 2024002 has no notifications, so the alerts screen shows the empty message.
                aparelho.Comando("pick drpTipoAcesso 1", "type txtUsuario 2024002", "type txtSenha xyz789", "tap Entrar");
                var tela = aparelho.Comando("tap alertas.png");
                Assert.Contains("== Sem alertas", tela);
                Assert.Contains("label: Não existem avisos", tela);
            }
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
            {
                aparelho.Comando("tap alertas.png");
                // Removing a notification on the portal shows only after a pull refreshes the
                // list, from 2 to 1.
                Conta("2024001").Notificacoes.RemoveAt(0);
                Assert.Contains("== Alertas (1)", aparelho.Comando("pull"));
                Portal.Dispose();
                // With the portal gone, the pull reports the connection error in a warning alert.
                Assert.Contains("alert: Aviso: Aconteceu um erro : Connection refused", aparelho.Comando("pull"));
            }
        }

        [Fact]
        public void Chat_AbreELerZeraOContador()
        {
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
            {
                var tela = aparelho.Comando("tap chat_feed.png");
                Assert.Contains("== Mensagem", tela);
                Assert.Contains("destino=chat", tela);
                Assert.Contains("Conversas de Ana Souza.", tela);
                // After the chat is read, the toolbar shows chat.png instead of chat_feed.png.
                Assert.Contains("toolbar: [chat.png] [alertas.png]", aparelho.Comando("back"));
            }
            // A professor's toolbar has no chat button.
            Assert.Contains("toolbar: [alertas.png]", Entra(0, "carla", "giz2026", Path.Combine(Home, "outro")));
        }

        [Fact]
        public void MenuLateral_TrocaDeContaEGuardaAUltima()
        {
            Entra(1, "2024001", "abc123");
            // Adds the professor as a second saved account from the side menu.
            using (var aparelho = Abre())
                aparelho.Comando("menu", "tap Gerenciar Contas", "tap Adicionar conta", "pick drpTipoAcesso 0", "type txtUsuario carla", "type txtSenha giz2026", "tap Entrar");
            using (var aparelho = Abre())
            {
                // With two saved accounts, the app opens on the menu listing them.
                Assert.Contains("== Menu", aparelho.Tela);
                Assert.Contains("row 1: Ana Souza | RM 2024001", aparelho.Tela);
                Assert.Contains("row 2: Carla Mendes", aparelho.Tela);
                Assert.Contains("== Olá, Ana Souza", aparelho.Comando("row 1"));
            }
            // Points Ana's first notification at a student page; its "Mais infos" then ends on the
            // home welcome.
            Conta("2024001").Notificacoes[0].Pagina = "/aluno/boletim.faces";
            using (var aparelho = Abre())
            {
                Assert.Contains("== Alertas (2)", aparelho.Comando("back", "tap alertas.png"));
                Assert.Contains("Bem-vindo, Ana Souza!", aparelho.Comando("row 1", "tap Mais infos"));
            }
        }

        [Fact]
        public void GerenciarContas_AdicionaERemove()
        {
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
            {
                aparelho.Comando("menu", "tap Gerenciar Contas");
                // Cancelling "Adicionar conta" leaves the list unchanged.
                Assert.Contains("row 1: Ana Souza", aparelho.Comando("tap Adicionar conta", "tap Cancelar"));
                Assert.Contains("row 2: Carla Mendes", aparelho.Comando("tap Adicionar conta", "pick drpTipoAcesso 0", "type txtUsuario carla", "type txtSenha giz2026", "tap Entrar"));
                // Answering "Não" keeps the account.
                Assert.Contains("row 1: Ana Souza", aparelho.Comando("action 1 Remover", "tap Não"));

                // Removing Ana leaves one account, and back shows the account selection with the
                // removal message.
                var tela = aparelho.Comando("action 1 Remover", "tap Sim", "back");
                Assert.Contains("== Selecione uma conta", tela);
                Assert.Contains("Conta removida", tela);
            }
            // Removal drops the portal token and the local row, leaving only carla.
            Assert.Empty(Conta("2024001").Tokens);
            Assert.Equal(new[] { "carla" }, Contas());
        }

        [Fact]
        public void GerenciarContas_FalhaDoPortalMantemAConta()
        {
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
            {
                aparelho.Comando("menu", "tap Gerenciar Contas");
                // The portal is disposed before removal, so the portal call fails.
                Portal.Dispose();
                Assert.Contains("alert: Aviso: Aconteceu um erro :", aparelho.Comando("action 1 Remover", "tap Sim"));
                Assert.Contains("row 1: Ana Souza", aparelho.Comando("tap Ok"));
            }
            // The failed removal keeps the saved account.
            Assert.Equal(new[] { "2024001" }, Contas());
        }

        [Fact]
        public void Sobre_MostraOsDadosDaEscola()
        {
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
                Assert.Contains("alert: Sobre o aplicativo: Escola Modelo / --- / ", aparelho.Comando("menu", "tap Sobre o aplicativo"));
        }

        [Fact]
        public void SairEVoltar_BadgeToolbarEVoltarNaHome()
        {
            Entra(1, "2024001", "abc123");
            using (var aparelho = Abre())
            {
                // Back on the home page stays on the home page.
                Assert.Contains("== Olá, Ana Souza", aparelho.Comando("back"));
                // Stopping the app shows a badge of 2.
                Assert.Contains("badge: 2", aparelho.Comando("stop"));
                // Clearing the unread chat count on the portal turns the toolbar icon to chat.png
                // on resume.
                Conta("2024001").Chat = 0;
                Assert.Contains("toolbar: [chat.png] [alertas.png]", aparelho.Comando("resume"));
            }
        }
    }
}
