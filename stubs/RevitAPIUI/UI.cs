// Stand-in de l'API d'interface de Revit (RevitAPIUI.dll) : Revit, l'hôte, n'est pas disponible ici.
// Seuls les membres appelés par BririTia y figurent.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class UIDocument
    {
        public UIDocument(Document document, View activeView) { Document = document; ActiveView = activeView; }

        public Document Document { get; }
        public View ActiveView { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; }

        public UIDocument ActiveUIDocument { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    public static class TaskDialog
    {
        // Revit affiche une boîte de dialogue ; le stand-in écrit le message sur la sortie d'erreur
        public static void Show(string title, string mainInstruction) => Console.Error.WriteLine(title + " : " + mainInstruction);
    }
}

namespace Autodesk.Revit.UI.Selection
{
    // Espace de noms importé par ZalletoDashboard ; aucun membre n'y est appelé
    public class Selection { }
}
