/*
 * Data access for the local user table over a single SQLite connection, which is opened in the
 * constructor and released by Dispose. The database file is placed under the platform's
 * IConfig.DiretorioDb and named by Helpers.Escola.NomeBancoDados, so Escola must be set before a
 * UsuarioDao is created.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Brivevio.Gestor.PCL;
using Xamarin.Forms;
using System.IO;
using Brivevio.Gestor.PCL.Interfaces;

namespace Brivevio.Gestor.PCL
{
    public class UsuarioDao : IDisposable
    {
        private SQLiteConnection _conexao;

        public UsuarioDao()
        {
            IConfig config = DependencyService.Get<IConfig>();

            // The second argument tells sqlite-net to store DateTime values as ticks.
            _conexao = new SQLiteConnection(Path.Combine(config.DiretorioDb, Helpers.Escola.NomeBancoDados), true);

        }

        /// <summary>
        /// Acts as an upsert. An existing row matching Login case-insensitively and the same Tipo
        /// gets only its photo, name, login and password replaced, so Responsavel, UrlAbrirPush and
        /// UltimoUsuarioLogado stay as they were. The name is copied through the getter, so a name
        /// over 35 characters is stored already shortened.
        /// </summary>
        public void Insert(Brivevio.Gestor.PCL.Usuario contato)
        {
            var user = _conexao.Table<Usuario>().Where(s => s.Login.ToLower() == contato.Login.ToLower() && s.Tipo == contato.Tipo).FirstOrDefault();
            if (user != null)
            {
                user.Foto = contato.Foto;
                user.NomeUsuario = contato.NomeUsuario;
                user.Login = contato.Login;
                user.Senha = contato.Senha;
                _conexao.Update(user);
                return;
            }
            _conexao.Insert(contato);
        }

        public void Update(Usuario contato)
        {
            _conexao.Update(contato);
        }

        public void Delete(Usuario contato)
        {
            _conexao.Delete(contato);
        }

        public IList<Brivevio.Gestor.PCL.Usuario> ListarTodos()
        {
            return _conexao.Table<Usuario>().ToList();
        }

        /// <summary>
        /// Sets the field to null, so a second Dispose does nothing; any other call after Dispose
        /// fails on the null connection.
        /// </summary>
        public void Dispose()
        {
            if (_conexao != null)
            {
                _conexao.Dispose();
                _conexao = null;
            }

        }

        public void SetUltimoLogin(Usuario usuarioLogado)
        {
            // Clears the flag on every row first, so afterwards only the rows matching this Login
            // and Tipo are flagged.
            _conexao.Execute("update usuario set UltimoUsuarioLogado=0");
            _conexao.Execute("update usuario set UltimoUsuarioLogado=1 where Login=? and Tipo=?", usuarioLogado.Login, usuarioLogado.Tipo);

        }
        public void ResetaLogados()
        {
            _conexao.Execute("update usuario set UltimoUsuarioLogado=0");
        }
    }
}
