/*
 * Hands the shared code a folder for the SQLite database, resolving the device's personal
 * documents folder once and caching it.
 */
using System;
using Brivevio.Gestor.PCL.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Gestor.Droid.SQLiteConfig))]

namespace Gestor.Droid
{
    public class SQLiteConfig : IConfig
    {
        string _diretorioDb;
        public SQLiteConfig()
        {
        }

        public string DiretorioDb
        {
            get
            {
                // The path is looked up only while the cache is null or empty; later reads return
                // the cached value.
                if (string.IsNullOrEmpty(_diretorioDb))
                {
                    _diretorioDb = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }
                return _diretorioDb;
            }

        }
    }
}
