/*
 * Shows a web dashboard in an embedded WebView2 browser. The constructor keeps the Revit
 * application handle and starts browser set-up without waiting for it to finish.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BririTia
{
    public partial class ZalletoDashboard : Window
    {
        private UIApplication _uiApp;

        public ZalletoDashboard(UIApplication uiApp)
        {
            InitializeComponent();
            _uiApp = uiApp;
            InitializeBrowserAsync();
        }

        private async void InitializeBrowserAsync()
        {
            try
            {
                string userDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BririTia_Cache");
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userDataFolder);
                // Awaiting here guarantees that CoreWebView2 exists before Navigate uses it. The
                // constructor has already returned by then, so the window can appear before the
                // page loads.
                await webDashboard.EnsureCoreWebView2Async(environment);

                // 🔥 CACHE BUSTER : Forçage anti-cache avec v = Ticks absolus du système
                string targetUrl = "https://app.example/dashboard.html?env=revit&v=" + DateTime.Now.Ticks.ToString();
                webDashboard.CoreWebView2.Navigate(targetUrl);
            }
            catch (Exception ex)
            {
                // Errors show in a titled error box rather than a plain one.
                System.Windows.MessageBox.Show("Erreur de chargement du navigateur : " + ex.Message, "Erreur Zalleto", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
