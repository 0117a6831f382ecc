/*
 * Stores Alerta records in a local SQLite database, scoping most reads and bulk deletes to one
 * recipient login held in Destinatario. Each instance opens its own connection in the constructor,
 * to a file named by Helpers.Escola.NomeBancoDados inside the directory that the IConfig
 * dependency service supplies. That connection stays open until Dispose, so callers create, use
 * and dispose a DAO per operation, as AlertasPage does.
 */
using Brivevio.Gestor.PCL.Interfaces;
using Brivevio.Gestor.PCL;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace Brivevio.Gestor.PCL
{
    public class AlertaDao
    {
        private SQLiteConnection _conexao;

        public AlertaDao()
        {
            // Recupera o objeto retornado pelo serviço 
            var config = DependencyService.Get<IConfig>();

            // Carrega ou cria o banco de dados
            _conexao = new SQLiteConnection(System.IO.Path.Combine(config.DiretorioDb, Helpers.Escola.NomeBancoDados), true);
   
        }


        public void Insert(Alerta contato)
        {
            // Duplicates are judged by equal Titulo and Texto for the same user, so a second
            // user's identical alert is stored for that user.
            if (_conexao.Table<Alerta>().Where(s => (s.Titulo == contato.Titulo && s.Texto == contato.Texto && s.Destinatario == contato.Destinatario)).Any())
            {
                return;
            }

            _conexao.Insert(contato);
        }

        public void Update(Alerta alerta)
        {
            // Update matches the row by its AlertaID primary key, so the object must carry the id
            // it was stored with.
            _conexao.Update(alerta);
        }

        public void Delete(Alerta alerta)
        {
            _conexao.Delete(alerta);
        }

        public void DeleteAll()
        {
            // This overload scopes the delete to the currently logged-in user's alerts; the
            // overload below takes the user explicitly.
            var login = Helpers.UsuarioLogado.Login;

            var lista = _conexao.Table<Alerta>().Where(a => a.Destinatario == login).ToList();

            // Rows are deleted one at a time, each as its own statement.
            foreach (var v in lista)
            {
                _conexao.Delete(v);
            }
        }

        public void DeleteAll(Usuario alerta)
        {
            // Deletes the alerts of the given user, whoever is logged in, e.g. when that user's
            // account is removed.
            var lista = _conexao.Table<Alerta>().Where(a => a.Destinatario == alerta.Login).ToList();

            foreach (var v in lista)
            {
                _conexao.Delete(v);
            }
        }


        public void DeleteById(int id)
        {
            // An unknown id yields null, and nothing is deleted.
            var alerta = _conexao.Table<Alerta>().Where(a => a.AlertaID == id).FirstOrDefault();

            if (alerta != null)
                _conexao.Delete(alerta);
        }

        /// <summary>
        /// Returns only the logged-in user's alerts, so switching users changes the list.
        /// </summary>
        public List<Alerta> ListarTodos()
        {
            var login = Helpers.UsuarioLogado.Login;

            return _conexao.Table<Alerta>().Where(a => a.Destinatario == login).ToList();
        }

        public void Dispose()
        {
            // Clearing the field makes a second Dispose do nothing; no other method may be called
            // afterwards.
            if (_conexao != null)
            {
                _conexao.Dispose();
                _conexao = null;
            }

        }

    }
}
