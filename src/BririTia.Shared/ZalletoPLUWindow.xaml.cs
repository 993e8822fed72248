/*
 * Shows a web page in WebView2 and hands it a PDF file given at construction. Once a navigation
 * completes successfully and the file exists, the PDF is read, Base64-encoded and posted to the
 * page as a JSON message holding its file name and content. Read errors are shown in a message
 * box.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Web.WebView2.Core;

namespace BririTia
{
    public partial class ZalletoPLUWindow : Window
    {
        private UIApplication _uiApp;
        private string _pdfPath;

        public ZalletoPLUWindow(UIApplication uiApp, string pdfPath)
        {
            InitializeComponent();
            _uiApp = uiApp;
            _pdfPath = pdfPath; // On stocke le chemin du PDF
            InitializeBrowserAsync();
        }

        private async void InitializeBrowserAsync()
        {
            try
            {
                string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BririTia_Cache");
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                await webViewPLU.EnsureCoreWebView2Async(env);
                
                // Subscribed before Navigate so the first page load is caught; because the handler
                // runs on every completed navigation, a reload sends the PDF again.
                webViewPLU.NavigationCompleted += WebViewPLU_NavigationCompleted;
                
                // The tick value changes on each open, so the page is not served from cache.
                webViewPLU.CoreWebView2.Navigate("https://studio.example//analyse-plu2.html?env=revit&v=" + DateTime.Now.Ticks);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur navigateur : " + ex.Message);
            }
        }

        // Dès que la page HTML est chargée, on envoie le PDF
        private void WebViewPLU_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // A failed navigation, an empty path or a missing file sends nothing and shows no
            // message.
            if (e.IsSuccess && !string.IsNullOrEmpty(_pdfPath) && File.Exists(_pdfPath))
            {
                try
                {
                    // 1. On lit le PDF généré par Revit
                    byte[] byteArray = File.ReadAllBytes(_pdfPath);
                    // 2. On l'encode en Base64
                    string base64 = Convert.ToBase64String(byteArray);
                    // Only the bare file name, without its folder, goes into the JSON; the content
                    // travels in the base64 field.
                    string fileName = Path.GetFileName(_pdfPath);

                    // 3. On crée un paquet JSON pour envoyer à HTML
                    string jsonMessage = $"{{\"fileName\": \"{fileName}\", \"base64\": \"{base64}\"}}";
                    
                    // 4. On envoie le paquet à la page web
                    webViewPLU.CoreWebView2.PostWebMessageAsJson(jsonMessage);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur de lecture du PDF : " + ex.Message);
                }
            }
        }
    }
}
