// Stand-in de l'API de Revit (RevitAPI.dll) : Revit, l'hôte, n'est pas disponible ici.
// Seuls les membres appelés par BririTia y figurent, avec un comportement simple qui laisse le code tourner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_Walls, OST_Doors, OST_Windows }

    public enum BuiltInParameter { HOST_AREA_COMPUTED, ROOM_NUMBER }

    public enum ViewType { FloorPlan, CeilingPlan, ThreeD }

    public enum ImageFileType { JPEGLossless }

    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView }

    public enum ZoomFitType { FitToPage }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(long value) { Value = value; }

        public long Value { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ElementId a, ElementId b) => Equals(a, b);
        public static bool operator !=(ElementId a, ElementId b) => !Equals(a, b);
    }

    public class ElementSet { }

    public class Parameter
    {
        private readonly object _value;

        public Parameter(object value) { _value = value; }

        public bool HasValue => _value != null;
        public double AsDouble() => _value is double d ? d : 0;
        public string AsString() => _value as string;
    }

    public class Element
    {
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string Name { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        // Catégorie de l'élément, lue par FilteredElementCollector.OfCategory
        public BuiltInCategory? Category { get; set; }
        public Dictionary<BuiltInParameter, Parameter> Parameters { get; } = new Dictionary<BuiltInParameter, Parameter>();

        public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.TryGetValue(parameterId, out var p) ? p : null;
    }

    // Type d'élément (type de mur, famille...) : laissé de côté par WhereElementIsNotElementType
    public class ElementType : Element { }

    public class FamilyInstance : Element
    {
        public Architecture.Room Room { get; set; }
        public Architecture.Room ToRoom { get; set; }
        public Architecture.Room FromRoom { get; set; }
    }

    public class View : Element
    {
        public ViewType ViewType { get; set; }
    }

    public class View3D : View
    {
        public View3D() { ViewType = ViewType.ThreeD; }
    }

    public class Document
    {
        // Image JPEG blanche d'un pixel : le stand-in n'est pas un moteur de rendu
        private const string BlankJpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAB//EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AQH//2Q==";
        // PDF d'une page blanche
        private const string BlankPdf = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n";

        private readonly List<Element> _elements = new List<Element>();

        internal IEnumerable<Element> Elements => _elements;

        // Ajoute un élément à la maquette et lui donne son identifiant
        public ElementId Add(Element element)
        {
            // Revit has no such method and creates elements inside transactions. Here ids follow
            // the order of adding, so the first element gets id 1 and the third gets id 3.
            element.Id = new ElementId(_elements.Count + 1);
            _elements.Add(element);
            return element.Id;
        }

        public Element GetElement(ElementId id) => _elements.FirstOrDefault(e => e.Id == id);

        /// <summary>
        /// Revit renders the view into the image. This stub ignores every option except FilePath
        /// and writes the same one-pixel blank JPEG to FilePath followed by ".jpg".
        /// </summary>
        public void ExportImage(ImageExportOptions options) => File.WriteAllBytes(options.FilePath + ".jpg", Convert.FromBase64String(BlankJpeg));

        public bool Export(string folder, IList<ElementId> viewIds, PDFExportOptions options)
        {
            // Revit prints each listed view. Here viewIds and Combine are ignored, one blank page
            // is written under the options' file name, and the call returns true every time.
            File.WriteAllText(Path.Combine(folder, options.FileName + ".pdf"), BlankPdf);
            return true;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) { _elements = document.Elements; }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            _elements = _elements.Where(e => e.Category == category);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            _elements = _elements.Where(e => !(e is ElementType));
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ImageExportOptions
    {
        public string FilePath { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; }
        public ImageFileType ShadowViewsFileType { get; set; }
        public ExportRange ExportRange { get; set; }
        public ZoomFitType ZoomType { get; set; }
        public int PixelSize { get; set; }
    }

    public class PDFExportOptions
    {
        public string FileName { get; set; }
        public bool Combine { get; set; }
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public XYZ CrossProduct(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public XYZ Normalize()
        {
            double length = Math.Sqrt(X * X + Y * Y + Z * Z);
            return length == 0 ? this : new XYZ(X / length, Y / length, Z / length);
        }
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = new XYZ(0, 0, 0);
        public XYZ BasisX { get; set; } = new XYZ(1, 0, 0);
        public XYZ BasisY { get; set; } = new XYZ(0, 1, 0);
        public XYZ BasisZ { get; set; } = new XYZ(0, 0, 1);

        public static Transform Identity => new Transform();

        public XYZ OfPoint(XYZ point) => Apply(point, Origin);

        // Composition : this appliqué après right
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = Apply(right.BasisX, null),
            BasisY = Apply(right.BasisY, null),
            BasisZ = Apply(right.BasisZ, null)
        };

        private XYZ Apply(XYZ p, XYZ origin) => new XYZ(
            (origin?.X ?? 0) + BasisX.X * p.X + BasisY.X * p.Y + BasisZ.X * p.Z,
            (origin?.Y ?? 0) + BasisX.Y * p.X + BasisY.Y * p.Y + BasisZ.Y * p.Z,
            (origin?.Z ?? 0) + BasisX.Z * p.X + BasisY.Z * p.Y + BasisZ.Z * p.Z);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}
