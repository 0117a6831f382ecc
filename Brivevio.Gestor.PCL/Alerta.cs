using System;
using SQLite;

namespace Brivevio.Gestor.PCL
{
    public class Alerta
    {
        public Alerta()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int AlertaID { get; set; }

        public string Titulo { get; set; }

        public string Texto { get; set; }

        public string TextoExibir
        {
            get
            {
                // Texts of 100 characters or more are cut to 98 plus "...", e.g. 120 characters
                // display as 101. A null Texto throws here.
                if (this.Texto.Length >= 100)
                {
                    return this.Texto.Substring(0, 98) + "...";
                }
                else
                {
                    return this.Texto;
                }
            }
        }

        public DateTime RecebidoEm { get; set; }

        public string urlParametro { get; set; }

        public bool Arquivado { get; set; }

        //Login do Usuario na qual o aviso pertence, para filtrar quando o User for alternado entre um aluno e outro
        public string Destinatario { get; set; }

        public bool Lido { get; set; }
    }
}
