/*
 * Hosts a web audit page in an embedded WebView2 browser and answers its requests for a plan image
 * from Revit. The constructor starts browser set-up without waiting for it to finish. Once the
 * page is loaded, a "capturer_plan" message from the page runs PrendrePhotoPlan. That method
 * exports the active plan view to a JPEG in the temp folder and hands the image back to the page
 * as a base64 string through a page function. Capture failures are reported inside the page rather
 * than in a Revit dialog.
 */
using System;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Controls;

namespace BririTia
{
    public partial class ZalletoAuditWindow : Window
    {
        private UIApplication _uiApp;

        public ZalletoAuditWindow(UIApplication uiApp)
        {
            InitializeComponent();
            _uiApp = uiApp;
            InitializeBrowserAsync();
        }

        private async void InitializeBrowserAsync()
        {
            try
            {
                // Each browser window shown here uses this same profile folder under local
                // application data, so they share cookies and cache.
                string userDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BririTia_Cache");
                var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await webViewAudit.EnsureCoreWebView2Async(environment);

                webViewAudit.CoreWebView2.Navigate("https://app.example//audit_plan2.html?env=revit&v=" + DateTime.Now.Ticks);
                webViewAudit.CoreWebView2.WebMessageReceived += (sender, args) =>
                {
                    string message = args.TryGetWebMessageAsString();
                    if (message == "capturer_plan")
                    {
                        PrendrePhotoPlan();
                    }
                };
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Erreur navigateur : " + ex.Message);
            }
        }

        private void PrendrePhotoPlan()
        {
            try
            {
                Document doc = _uiApp.ActiveUIDocument.Document;
                Autodesk.Revit.DB.View activeView = _uiApp.ActiveUIDocument.ActiveView;

                // Only floor and ceiling plans are accepted; for any other view the page gets a
                // warning and nothing is exported.
                if (activeView.ViewType != ViewType.FloorPlan && activeView.ViewType != ViewType.CeilingPlan)
                {
                    webViewAudit.CoreWebView2.ExecuteScriptAsync("window.erreurCaptureRevit('⚠\uFE0F Veuillez vous placer sur une vue en plan (2D) dans Revit avant d\\'ajouter un niveau.');");
                    return;
                }

                string tempPath = System.IO.Path.GetTempPath();
                string fileNameBase = "zalleto_audit_temp";
                
                // Clearing earlier exports with the same prefix makes sure that files[0] after the
                // export is the new image and not a leftover.
                string[] oldFiles = System.IO.Directory.GetFiles(tempPath, fileNameBase + "*.jpg");
                foreach (string f in oldFiles) System.IO.File.Delete(f);

                string fullPath = System.IO.Path.Combine(tempPath, fileNameBase);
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

                    webViewAudit.CoreWebView2.ExecuteScriptAsync($"window.recevoirImageDeRevit('{base64String}')");
                    System.IO.File.Delete(fileToProcess);
                }
            }
            catch (Exception ex)
            {
                // Escapes the message so it fits inside the single-quoted JavaScript string below.
                // Backslashes are escaped first so that the ones added for quotes are not doubled;
                // for example, it's becomes it\'s.
                string message = ex.Message.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
                webViewAudit.CoreWebView2.ExecuteScriptAsync("window.erreurCaptureRevit('Erreur technique : " + message + "');");
            }
        }
    }
}
