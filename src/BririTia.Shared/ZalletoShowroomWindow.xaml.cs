/*
 * Opens a web showroom page in WebView2 and, when a GLB file path is given and that file exists,
 * lets the page load the file. The file's folder is mapped to a virtual HTTPS host name, and the
 * page gets the file's URL on that host in its autoGlb query parameter. Otherwise the page opens
 * without a model.
 */
using System;
using System.IO;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Web.WebView2.Core;

namespace BririTia
{
    public partial class ZalletoShowroomWindow : Window
    {
        private string _generatedGlbPath;

        public ZalletoShowroomWindow(string glbPath)
        {
            InitializeComponent();
            _generatedGlbPath = glbPath;
            InitializeBrowserAsync();
        }

        private async void InitializeBrowserAsync()
        {
            try
            {
                string cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BririTia_Cache");
                var env = await CoreWebView2Environment.CreateAsync(null, cacheFolder, null);
                await webView.EnsureCoreWebView2Async(env);

                // Navigation dynamique vers l'URL pur Web du Studio Showroom
                if (!string.IsNullOrEmpty(_generatedGlbPath) && File.Exists(_generatedGlbPath))
                {
                    string folderOfGlb = Path.GetDirectoryName(_generatedGlbPath);
                    string fileNameGlb = Path.GetFileName(_generatedGlbPath);
                    // The mapping has to exist before Navigate so the page can fetch the GLB by
                    // URL, and Allow lets pages from any origin read from this host.
                    webView.CoreWebView2.SetVirtualHostNameToFolderMapping("zalleto-local.internal", folderOfGlb, CoreWebView2HostResourceAccessKind.Allow);
                    
                    string targetUrl = "https://studio.example//studio-showroom-revit.html?env=revit&autoGlb=https://zalleto-local.internal/" + fileNameGlb;
                    webView.CoreWebView2.Navigate(targetUrl);
                }
                else
                {
                    // With no usable GLB file, the page opens without the autoGlb parameter.
                    webView.CoreWebView2.Navigate("https://studio.example/studio-showroom-revit.html?env=revit");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur navigateur : " + ex.Message);
            }
        }
    }
}
