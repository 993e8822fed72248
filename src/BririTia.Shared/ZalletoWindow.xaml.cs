/*
 * Hosts a rendering web page in WebView2 and gives it a snapshot of the current Revit view on
 * request. When the page posts "capturer_vue", the current view is exported as a 1536-pixel JPEG
 * to the temp folder. The image is read back, Base64-encoded and handed to the page's
 * recevoirImageDeSketchup function before the file is deleted. If the capture fails, the user sees
 * a dialog and the page is asked to reset its image.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace BririTia
{
    public partial class ZalletoWindow : Window
    {
        private UIApplication _uiApp;

        public ZalletoWindow(UIApplication uiApp)
        {
            InitializeComponent();
            _uiApp = uiApp;
            InitializeBrowserAsync();
        }

        private async void InitializeBrowserAsync()
        {
            try
            {
                // Uses the same BririTia_Cache profile folder as the other windows, so they share
                // browser state.
                string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BririTia_Cache");
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                await webView.EnsureCoreWebView2Async(env);

                webView.CoreWebView2.Navigate("https://studio.example//rendu-3drevit.html?env=revit");

                webView.CoreWebView2.WebMessageReceived += (sender, args) =>
                {
                    string message = args.TryGetWebMessageAsString();
                    // Any other message text is ignored.
                    if (message == "capturer_vue")
                    {
                        PrendrePhotoRevit();
                    }
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur de chargement du navigateur : " + ex.Message);
            }
        }

        private void PrendrePhotoRevit()
        {
            try
            {
                Document doc = _uiApp.ActiveUIDocument.Document;
                String tempFolder = System.IO.Path.GetTempPath();
                String tempFileName = "briritia_temp";

                // Earlier briritia_temp exports are removed so the wildcard search after
                // ExportImage finds only this run's file.
                foreach (string oldFile in System.IO.Directory.GetFiles(tempFolder, tempFileName + "*.jpg"))
                    System.IO.File.Delete(oldFile);

                String exportPath = System.IO.Path.Combine(tempFolder, tempFileName);
                // CurrentView exports the whole current view, not just its visible region.
                ImageExportOptions imgOptions = new ImageExportOptions
                {
                    FilePath = exportPath,
                    HLRandWFViewsFileType = ImageFileType.JPEGLossless,
                    ShadowViewsFileType = ImageFileType.JPEGLossless,
                    ExportRange = ExportRange.CurrentView,
                    ZoomType = ZoomFitType.FitToPage,
                    PixelSize = 1536
                };

                doc.ExportImage(imgOptions);

                String[] generatedFiles = System.IO.Directory.GetFiles(tempFolder, tempFileName + "*.jpg");
                if (generatedFiles.Length > 0)
                {
                    String firstFilePath = generatedFiles[0];
                    byte[] imageBytes = File.ReadAllBytes(firstFilePath);
                    string base64Image = Convert.ToBase64String(imageBytes);

                    // Base64 has no quote characters, so it fits safely inside the single-quoted
                    // script string.
                    webView.CoreWebView2.ExecuteScriptAsync($"window.recevoirImageDeSketchup('{base64Image}')");

                    System.IO.File.Delete(firstFilePath);
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erreur Capture Zalleto", "Impossible de capturer la vue : " + ex.Message);
                // The typeof check means pages that have no resetImage function simply do nothing.
                webView.CoreWebView2.ExecuteScriptAsync("if(typeof resetImage === 'function') resetImage();");
            }
        }
    }
}
