/*
 * Shows one of four bundled animated GIFs picked by a type key, and closes itself for any other
 * key or when its button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;

namespace BrariTia
{
    public partial class GifWindow : System.Windows.Window
    {
        public GifWindow(string type)
        {
            this.InitializeComponent();
            // Keys match case-sensitively; an unknown key, including null, reaches the default
            // branch, which calls Close inside the constructor, before any caller has shown the
            // window.
            switch (type)
            {
                case "im":
                    this.GifImageMain.Uri = new Uri("/images/add-im.gif", UriKind.RelativeOrAbsolute);
                    break;
                case "wiki":
                    this.GifImageMain.Uri = new Uri("/images/add-wiki.gif", UriKind.RelativeOrAbsolute);
                    break;
                case "file":
                    this.GifImageMain.Uri = new Uri("/images/add-file.gif", UriKind.RelativeOrAbsolute);
                    break;
                case "search":
                    this.GifImageMain.Uri = new Uri("/images/add-search.gif", UriKind.RelativeOrAbsolute);
                    break;
                default:
                    this.Close();
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
