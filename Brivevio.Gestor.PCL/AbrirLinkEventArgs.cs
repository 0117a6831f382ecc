/*
 * Event data that carries the URL to open.
 */
using System;

namespace Brivevio.Gestor.PCL
{
    public class AbrirLinkEventArgs : EventArgs
    {
        public String UrlAbrir { get; set; }
    }
}
