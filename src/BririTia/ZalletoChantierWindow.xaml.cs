/*
 * Opens a web site-management page in an embedded WebView2 browser that shares its profile folder
 * with the other windows, with no link to Revit data.
 */
using System;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace BririTia
{
    public partial class ZalletoChantierWindow : Window
    {
        public ZalletoChantierWindow()
        {
            InitializeComponent();
            InitializeBrowserAsync();
        }

        private async void InitializeBrowserAsync()
        {
            try
            {
                string cacheFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BririTia_Cache");
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, cacheFolder);
                await webView.EnsureCoreWebView2Async(environment);
                webView.CoreWebView2.Navigate("https://app.example//studio-gestion-chantier.html?env=revit");
            }
            catch (Exception ex)
            {
                // Any set-up failure ends in a message box and leaves the browser area empty.
                System.Windows.MessageBox.Show("Erreur navigateur : " + ex.Message);
            }
        }
    }
}
