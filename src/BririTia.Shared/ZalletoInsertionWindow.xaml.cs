/*
 * Hosts a web page in a WebView2 control and answers its request for a picture of the current
 * Revit view. When the page posts the text "capturer_vue_3d", the visible region of the active
 * view is exported as a JPEG to the temp folder. The image is read back, Base64-encoded and passed
 * to the page's recevoirImageDeRevit function, then deleted. Browser and capture errors are shown
 * to the user instead of being thrown further.
 */
using System;
using System.IO;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Web.WebView2.Core;

namespace BririTia
{
    public partial class ZalletoInsertionWindow : Window
    {
        private UIApplication _uiApp;

        public ZalletoInsertionWindow(UIApplication uiApp)
        {
            InitializeComponent();
            _uiApp = uiApp;
            InitializeBrowserAsync();
        }

        private async void InitializeBrowserAsync()
        {
            try
            {
                // The browser profile lives in a BririTia_Cache folder under local app data, the
                // same folder the other windows use.
                string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BririTia_Cache");
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                await webViewInsertion.EnsureCoreWebView2Async(env);
                
                // Navigation vers la page web d'insertion paysagère
                webViewInsertion.CoreWebView2.Navigate("https://studio.example//insertion-paysagere2.html?env=revit&v=" + DateTime.Now.Ticks);

                webViewInsertion.CoreWebView2.WebMessageReceived += (sender, e) =>
                {
                    string message = e.TryGetWebMessageAsString();
                    // Any other message text is ignored.
                    if (message == "capturer_vue_3d")
                    {
                        PrendrePhoto();
                    }
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur navigateur : " + ex.Message);
            }
        }

        private void PrendrePhoto()
        {
            try
            {
                Document doc = _uiApp.ActiveUIDocument.Document;
                String tempFolder = System.IO.Path.GetTempPath();
                String tempFileName = "zalleto_insertion_temp";

                // Older exports with this prefix are deleted first, so the wildcard search after
                // the export finds only this run's file; the wildcard also covers any suffix the
                // export adds to the base name.
                foreach (string oldFile in System.IO.Directory.GetFiles(tempFolder, tempFileName + "*.jpg"))
                    System.IO.File.Delete(oldFile);

                String exportPath = System.IO.Path.Combine(tempFolder, tempFileName);
                // Makes a 2048-pixel image fitted to the page, limited to what is visible in the
                // current view.
                ImageExportOptions imgOptions = new ImageExportOptions
                {
                    FilePath = exportPath,
                    HLRandWFViewsFileType = ImageFileType.JPEGLossless,
                    ShadowViewsFileType = ImageFileType.JPEGLossless,
                    ExportRange = ExportRange.VisibleRegionOfCurrentView,
                    ZoomType = ZoomFitType.FitToPage,
                    PixelSize = 2048
                };

                doc.ExportImage(imgOptions);
                String[] generatedFiles = System.IO.Directory.GetFiles(tempFolder, tempFileName + "*.jpg");
                if (generatedFiles.Length > 0)
                {
                    String firstFilePath = generatedFiles[0];
                    byte[] imageBytes = File.ReadAllBytes(firstFilePath);
                    // The Base64 text goes inside a single-quoted JavaScript string, which works
                    // because Base64 has no quote characters.
                    string base64Image = Convert.ToBase64String(imageBytes);
                    
                    // Injection vers le script du composant d'insertion
                    webViewInsertion.CoreWebView2.ExecuteScriptAsync($"window.recevoirImageDeRevit('{base64Image}')");

                    // The file can be deleted here because the image data already travels in the
                    // script text.
                    System.IO.File.Delete(firstFilePath);
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Erreur", "Impossible de capturer la vue : " + ex.Message);
            }
        }
    }
}
