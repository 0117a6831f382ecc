// Part of the device stand-in: shows the visible Xamarin.Forms page as text (title, toolbar
// icons, then each visible view in order) with the open alert, the badge and the addresses sent
// to the system browser.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public static class Screen
    {
        public static string Render(Page pagina, AlertArguments alerta, int? badge, List<string> navegador)
        {
            var tela = new StringBuilder();
            tela.AppendLine("== " + (pagina == null ? "(no page)" : pagina.Title ?? ""));
            if (pagina != null)
            {
                var icones = pagina.ToolbarItems.Select(t => "[" + Icone(t) + "]").ToList();
                if (icones.Count > 0)
                    tela.AppendLine("toolbar: " + string.Join(" ", icones));
                foreach (var view in Visiveis<View>(pagina))
                    Linha(view, tela);
            }
            if (alerta != null)
            {
                tela.AppendLine("alert: " + alerta.Title + ": " + (alerta.Message ?? "").Replace("\n", " / "));
                tela.AppendLine("  buttons: " + string.Join(" ", new[] { alerta.Accept, alerta.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
            }
            if (badge != null)
                tela.AppendLine("badge: " + badge);
            foreach (var url in navegador)
                tela.AppendLine("browser: " + url);
            return tela.ToString();
        }

        static void Linha(View view, StringBuilder tela)
        {
            switch (view)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    tela.AppendLine("label: " + label.Text.Replace("\n", " / "));
                    break;
                case Entry entry:
                    var texto = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    tela.AppendLine("entry " + entry.StyleId + " (" + entry.Placeholder + "): " + texto);
                    break;
                case Picker picker:
                    var itens = picker.Items.Select((item, i) => (i == picker.SelectedIndex ? "*" : "") + i + ":" + item);
                    tela.AppendLine("picker " + picker.StyleId + " (" + picker.Title + "): " + string.Join(" ", itens));
                    break;
                case Button botao:
                    tela.AppendLine("button [" + botao.Text + "]" + (botao.IsEnabled ? "" : " (disabled)"));
                    break;
                case WebView web:
                    Web.Descreve(web, tela);
                    break;
                case ListView lista:
                    int n = 0;
                    foreach (var celula in lista.TemplatedItems)
                    {
                        var textos = celula is ViewCell vc ? Visiveis<Label>(vc.View).Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)) : Enumerable.Empty<string>();
                        tela.AppendLine("row " + (++n) + ": " + string.Join(" | ", textos));
                    }
                    break;
            }
        }

        /// <summary>
        /// The page's visible views of type T, in order; a list's header comes before its rows.
        /// </summary>
        public static IEnumerable<T> Visiveis<T>(Element raiz) where T : Element
        {
            if (raiz == null || (raiz is VisualElement visual && !visual.IsVisible))
                yield break;
            if (raiz is ListView lista)
            {
                if (lista.Header is View cabecalho)
                    foreach (var item in Visiveis<T>(cabecalho))
                        yield return item;
                if (lista is T listaAchada)
                    yield return listaAchada;
                yield break;
            }
            if (raiz is T achado)
                yield return achado;
            IEnumerable<Element> filhos;
            if (raiz is ContentPage pagina)
                filhos = new Element[] { pagina.Content };
            else if (raiz is ContentView conteudo)
                filhos = new Element[] { conteudo.Content };
            else if (raiz is Layout layout)
                filhos = ((ILayoutController)layout).Children;
            else
                yield break;
            foreach (var filho in filhos)
                foreach (var item in Visiveis<T>(filho))
                    yield return item;
        }

        public static IEnumerable<object> Itens(ListView lista)
        {
            return lista.TemplatedItems.Select(c => c.BindingContext);
        }

        public static string Icone(ToolbarItem item)
        {
            return item.IconImageSource is FileImageSource arquivo ? arquivo.File : item.Text;
        }
    }
}
