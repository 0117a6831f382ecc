/*
 * A user row in the local SQLite table, holding the login type, credentials, photo and flags. It
 * also has two computed views: a shortened display name and a student enrolment label.
 */
using SQLite;
using System;

namespace Brivevio.Gestor.PCL
{
    public class Usuario
    {
        public Usuario()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int UsuarioId { get; set; }

        public TipoLogin Tipo { get; set; }

        public string Login { get; set; }

        public string Senha { get; set; }
        /// <summary>
        /// Kept only in memory and never written to the table.
        /// </summary>
        [Ignore]
        public string QtdMensagemChat { get; set; }

        string _nomeUsuario;
        public string NomeUsuario
        {
            get
            {
                // For example, a 40-character name is read back as its first 35 characters plus
                // "...". The setter still keeps the full value.
                if (_nomeUsuario != null && _nomeUsuario.Length > 35)
                    return _nomeUsuario.Substring(0, 35) + "...";
                return _nomeUsuario;

            }
            set
            {
                _nomeUsuario = value;
            }
        }
        public byte[] Foto { get; set; }

        public bool Responsavel { get; set; }

        public string UrlAbrirPush { get; set; }

        public bool UltimoUsuarioLogado { get; set; }

        /// <summary>
        /// Example: a student with Login "123" gives "RM 123"; any other type gives an empty
        /// string.
        /// </summary>
        public String Matricula
        {
            get
            {
                if (Tipo != TipoLogin.Aluno)
                    return "";
                else
                    return "RM " + Login;
            }
        }
    }
}
