/*
 * Hosts a web 3D evolution page and supplies it with an image of the current Revit view on
 * request. A "capturer_vue_3d" message from the page runs PrendrePhoto. That method exports the
 * active view to a JPEG in the temp folder, sends it base64-encoded to a page function and deletes
 * the file. Unlike the plan capture in the audit window, any view type is accepted, and errors go
 * to a Revit dialog instead of the page.
 */
using System;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace BririTia
{
    public partial class ZalletoEvolutionWindow : Window
    {
        private UIApplication _uiApp;

        public ZalletoEvolutionWindow(UIApplication uiApp)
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
                await webViewEvolution.EnsureCoreWebView2Async(environment);

                // Cache-Buster pour vider le navigateur à l'ouverture
                webViewEvolution.CoreWebView2.Navigate("https://app.example//evolution-3d2.html?env=revit&v=" + DateTime.Now.Ticks.ToString());
                // Only the exact text capturer_vue_3d triggers a capture; other messages are
                // ignored.
                webViewEvolution.CoreWebView2.WebMessageReceived += (sender, e) =>
                {
                    string message = e.TryGetWebMessageAsString();
                    if (message == "capturer_vue_3d")
                    {
                        PrendrePhoto();
                    }
                };
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Erreur navigateur : " + ex.Message);
            }
        }

        private void PrendrePhoto()
        {
            try
            {
                Document doc = _uiApp.ActiveUIDocument.Document;

                string tempPath = System.IO.Path.GetTempPath();
                string fileNameBase = "zalleto_evolution_temp";

                // Its own file prefix keeps this cleanup from removing the audit window's images.
                // Emptying the folder of this prefix first makes files[0] the fresh export.
                string[] oldFiles = System.IO.Directory.GetFiles(tempPath, fileNameBase + "*.jpg");
                foreach (string f in oldFiles) System.IO.File.Delete(f);

                string fullPath = System.IO.Path.Combine(tempPath, fileNameBase);
                // The export is the current view fitted to a 2048-pixel size in lossless JPEG, for
                // both hidden-line and shaded view types.
                ImageExportOptions exportOptions = new ImageExportOptions
                {
                    FilePath = fullPath,
                    HLRandWFViewsFileType = ImageFileType.JPEGLossless,
                    ShadowViewsFileType = ImageFileType.JPEGLossless,
                    ExportRange = ExportRange.CurrentView,
                    ZoomType = ZoomFitType.FitToPage,
                    PixelSize = 2048
                };

                doc.ExportImage(exportOptions);

                string[] files = System.IO.Directory.GetFiles(tempPath, fileNameBase + "*.jpg");
                if (files.Length > 0)
                {
                    string fileToProcess = files[0];
                    byte[] imageBytes = System.IO.File.ReadAllBytes(fileToProcess);
                    string base64String = Convert.ToBase64String(imageBytes);

                    webViewEvolution.CoreWebView2.ExecuteScriptAsync($"window.recevoirImageDeRevit('{base64String}')");
                    // The file is deleted only after its bytes are read and the script is queued;
                    // if no file matched, nothing is sent to the page.
                    System.IO.File.Delete(fileToProcess);
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erreur", "Impossible de capturer la vue : " + ex.Message);
            }
        }
    }
}
