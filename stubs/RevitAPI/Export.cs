// Stand-in de l'API d'export de Revit (RevitAPI.dll) : le contexte d'export et les nœuds qu'il reçoit.
// CustomExporter n'est pas un moteur de rendu : il parcourt les éléments du document sans géométrie.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction { Proceed }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class MaterialNode
    {
        public MaterialNode(Color color, double transparency) { Color = color; Transparency = transparency; }

        public Color Color { get; }
        public double Transparency { get; }
    }

    public class PolymeshFacet
    {
        public PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }

        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    public class PolymeshTopology
    {
        private readonly IList<XYZ> _points;
        private readonly IList<PolymeshFacet> _facets;

        public PolymeshTopology(IList<XYZ> points, IList<PolymeshFacet> facets) { _points = points; _facets = facets; }

        public IList<XYZ> GetPoints() => _points;
        public IList<PolymeshFacet> GetFacets() => _facets;
    }

    public class InstanceNode
    {
        private readonly Transform _transform;

        public InstanceNode(Transform transform) { _transform = transform; }

        public Transform GetTransform() => _transform;
    }

    public class LinkNode
    {
        private readonly Transform _transform;

        public LinkNode(Transform transform) { _transform = transform; }

        public Transform GetTransform() => _transform;
    }

    public class ViewNode { }
    public class FaceNode { }
    public class RPCNode { }
    public class LightNode { }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    public class CustomExporter
    {
        private readonly Document _document;
        private readonly IExportContext _context;

        public CustomExporter(Document document, IExportContext context) { _document = document; _context = context; }

        // Parcours simple, dans l'ordre où Revit appelle le contexte
        public void Export(View view)
        {
            // Revit streams instances, links, materials and polymeshes to the context, but this
            // walk passes no geometry. OnMaterial, OnPolymesh, OnInstanceBegin and the other node
            // callbacks are never called here, and the values returned by the Begin methods are
            // ignored. Every element of the document is visited, whether or not it appears in the
            // view.
            if (!_context.Start()) return;
            _context.OnViewBegin(new ViewNode());
            foreach (Element element in _document.Elements)
            {
                if (_context.IsCanceled()) break;
                _context.OnElementBegin(element.Id);
                _context.OnElementEnd(element.Id);
            }
            _context.OnViewEnd(view.Id);
            _context.Finish();
        }
    }
}
