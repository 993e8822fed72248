/*
 * Reads quantities from the open Revit model and sends them to a web estimate page once that page
 * has loaded. After browser set-up, each successful navigation runs one pass. The pass sums wall
 * area in square metres and counts door and window instances, each grouped by type name and
 * location. The groups become text lines, and the lines and totals are packed into one hand-built
 * JSON message posted to the page. Errors during the pass show in a message box, and a failed
 * navigation sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace BririTia
{
    public partial class ZalletoBIMWindow : Window
    {
        private UIApplication _uiApp;

        public ZalletoBIMWindow(UIApplication uiApp)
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
                await webViewBIM.EnsureCoreWebView2Async(environment);

                // The handler is attached before Navigate so the first load is not missed. It
                // fires again on every later navigation, such as a reload, and resends fresh data
                // each time.
                webViewBIM.NavigationCompleted += WebViewBIM_NavigationCompleted;

                webViewBIM.CoreWebView2.Navigate("https://app.example//pre-metre-dpgf2.html?env=revit&action=bim_dpgf&v=" + DateTime.Now.Ticks);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Erreur navigateur : " + ex.Message);
            }
        }

        private void WebViewBIM_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                try
                {
                    Document doc = _uiApp.ActiveUIDocument.Document;

                    // 1. CUMUL COMPLET DES MURS PAR TYPE ET PAR NIVEAU
                    var walls = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType();
                    Dictionary<string, double> wallDetails = new Dictionary<string, double>();
                    double totalWallArea = 0;
                    foreach(Element w in walls)
                    {
                        // Walls without a computed area value are skipped entirely, so they appear
                        // neither in the groups nor in the total.
                        Parameter p = w.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
                        if (p != null && p.HasValue)
                        {
                            // On récupère le nom du type et du niveau, on nettoie les guillemets pour le JSON JS
                            string name = w.Name.Replace("\"", "'").Replace("\\", "");
                            // A wall without a level gets a fixed placeholder label instead, so
                            // all such walls still group together.
                            string levelName = w.LevelId != ElementId.InvalidElementId ? doc.GetElement(w.LevelId).Name : "Niveau non défini";
                            string groupKey = $"{name} (Loc: {levelName})";

                            // Revit stores area in square feet, and this factor converts it to
                            // square metres; for example, 100 ft² becomes 9.290304 m².
                            double areaM2 = p.AsDouble() * 0.09290304;
                            // Instances with the same type name and level add into one entry; for
                            // example, 10 m² and 5 m² of one type on one level give a single 15 m²
                            // line.
                            if (wallDetails.ContainsKey(groupKey)) wallDetails[groupKey] += areaM2;
                            else wallDetails[groupKey] = areaM2;
                            totalWallArea += areaM2;
                        }
                    }

                    // Construction de la chaîne de métrés des murs par type/niveau
                    string wallsDetail = "";
                    foreach(var item in wallDetails)
                    {
                        // Invariant culture keeps a dot as the decimal mark even under a French
                        // locale. The \\n in this C# string is written out as the JSON escape for
                        // a newline, which the page decodes.
                        wallsDetail += $"- {item.Key} : {Math.Round(item.Value, 2).ToString(System.Globalization.CultureInfo.InvariantCulture)} m²\\n";
                    }

                    // 2. CUMUL DETAILLE DES PORTES PAR TYPE ET NIVEAU
                    var doors = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Doors).WhereElementIsNotElementType();
                    Dictionary<string, int> doorDetails = new Dictionary<string, int>();
                    int totalDoors = 0;
                    foreach(Element e_item in doors)
                    {
                        string name = e_item.Name.Replace("\"", "'").Replace("\\", "");
                        string levelName = e_item.LevelId != ElementId.InvalidElementId ? doc.GetElement(e_item.LevelId).Name : "Niveau inconnu";
                        FamilyInstance fi = e_item as FamilyInstance;
                        if (fi != null)
                        {
                            // The room is taken from Room first, then ToRoom, then FromRoom. The
                            // room number is appended to the level label, or the room name is used
                            // when the number has no value.
                            Room room = fi.Room ?? fi.ToRoom ?? fi.FromRoom;
                            if (room != null)
                            {
                                Parameter numPar = room.get_Parameter(BuiltInParameter.ROOM_NUMBER);
                                levelName += " - " + (numPar != null && numPar.HasValue ? numPar.AsString() : room.Name);
                            }
                        }
                        // Level and room names were not cleaned above, so quotes and backslashes
                        // are stripped here before they enter the JSON text. For example, a door
                        // of type Door 90 on Level 1 in room 101 gets the key Door 90 (Loc: Level
                        // 1 - 101).
                        string groupKey = $"{name} (Loc: {levelName.Replace("\"", "'").Replace("\\", "")})";
                        
                        if (doorDetails.ContainsKey(groupKey)) doorDetails[groupKey]++;
                        else doorDetails[groupKey] = 1;
                        // Every door instance is counted, whether or not it has a level or a room.
                        totalDoors++;
                    }

                    // Construction de la chaîne de métrés des portes par type/niveau
                    string doorsDetail = "";
                    foreach(var item in doorDetails)
                    {
                        doorsDetail += $"- {item.Key} : {item.Value} unité(s)\\n";
                    }

                    // 3. CUMUL DETAILLE DES FENETRES PAR TYPE ET NIVEAU
                    var windows = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Windows).WhereElementIsNotElementType();
                    Dictionary<string, int> windowDetails = new Dictionary<string, int>();
                    int totalWindows = 0;
                    // Windows follow the same grouping and room rules as doors, with their own
                    // dictionary and total.
                    foreach(Element el in windows)
                    {
                        string name = el.Name.Replace("\"", "'").Replace("\\", "");
                        string levelName = el.LevelId != ElementId.InvalidElementId ? doc.GetElement(el.LevelId).Name : "Niveau inconnu";
                        FamilyInstance fi = el as FamilyInstance;
                        if (fi != null)
                        {
                            Room room = fi.Room ?? fi.ToRoom ?? fi.FromRoom;
                            if (room != null)
                            {
                                Parameter numPar = room.get_Parameter(BuiltInParameter.ROOM_NUMBER);
                                levelName += " - " + (numPar != null && numPar.HasValue ? numPar.AsString() : room.Name);
                            }
                        }
                        string groupKey = $"{name} (Loc: {levelName.Replace("\"", "'").Replace("\\", "")})";
                        
                        if (windowDetails.ContainsKey(groupKey)) windowDetails[groupKey]++;
                        else windowDetails[groupKey] = 1;
                        totalWindows++;
                    }

                    // Construction de la chaîne de métrés des fenêtres par type/niveau
                    string windowsDetail = "";
                    foreach(var item in windowDetails)
                    {
                        windowsDetail += $"- {item.Key} : {item.Value} unité(s)\\n";
                    }

                    // Formatage des totaux généraux
                    string totalWallsStr = Math.Round(totalWallArea, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);

                    // Construction du message JSON
                    string messageJson = $"{{\"type\": \"BIM_DATA\", \"totalWalls\": \"{totalWallsStr}\", \"totalDoors\": {totalDoors}, \"totalWindows\": {totalWindows}, \"wallsDetail\": \"{wallsDetail}\", \"doorsDetail\": \"{doorsDetail}\", \"windowsDetail\": \"{windowsDetail}\"}}";
                    // The wall total goes as a quoted string, while the door and window counts go
                    // as bare numbers; the detail strings carry only the newline escapes added
                    // above.
                    webViewBIM.CoreWebView2.PostWebMessageAsJson(messageJson);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Erreur d'extraction détaillée : " + ex.Message);
                }
            }
        }
    }
}
