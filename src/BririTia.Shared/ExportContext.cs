/*
 * Turns the model's tessellated geometry into one GLB file by handling Revit's custom export
 * callbacks. The instance and link callbacks keep a stack of accumulated transforms, so each
 * polymesh's points are placed in model space. OnMaterial sets the material for the polymeshes
 * that follow it, and OnPolymesh appends triangles to a mesh buffer keyed by material. Every 200
 * elements, and once more in Finish, the buffer is moved into the scene builder. Finish then
 * writes the scene as GLB to the export path, and a progress window, when one is given, receives
 * status text along the way.
 */
using System.Collections.Generic;
using System.Numerics;
using Autodesk.Revit.DB;
using SharpGLTF.Geometry;
using SharpGLTF.Geometry.VertexTypes;
using SharpGLTF.Materials;
using SharpGLTF.Scenes;
using SharpGLTF.Schema2;

namespace BririTia
{
    public class ZalletoGLTFExportContext : IExportContext
    {
        private Document _doc;
        private string _exportPath;
        private SceneBuilder _sceneBuilder;
        private MaterialBuilder _currentMaterial;
        /// <summary>
        /// The bottom entry is the identity pushed in the constructor, and each instance or link
        /// pushes its parent's transform times its own, so the top entry is the full transform for
        /// the geometry being received.
        /// </summary>
        private Stack<Transform> _transformStack;
        private int _elementCount = 0;

        // Tampon de stockage en mémoire pour l'élément actuellement analysé
        private Dictionary<MaterialBuilder, MeshBuilder<VertexPositionNormal>> _activeElementMeshes;
        private ZalletoExportProgress _progressWin;

        public ZalletoGLTFExportContext(Document doc, string exportPath, ZalletoExportProgress progressWin)
        {
            _doc = doc;
            _exportPath = exportPath;
            _progressWin = progressWin;
            _sceneBuilder = new SceneBuilder();
            _transformStack = new Stack<Transform>();
            _transformStack.Push(Transform.Identity);
            _activeElementMeshes = new Dictionary<MaterialBuilder, MeshBuilder<VertexPositionNormal>>();
        }

        public bool Start() => true;

        public void Finish()
        {
            // The flush must come before ToGltf2, or geometry from elements after the last
            // multiple of 200 would be left out of the file.
            FlushActiveElementMeshesToScene(); // On s'assure que le dernier élément est ajouté
            
            if (_progressWin != null)
            {
                _progressWin.UpdateProgress("Génération et compression de votre fichier Showroom 3D...", isIndeterminate: true);
            }
            
            // Génération du binaire GLB
            ModelRoot modelRoot = _sceneBuilder.ToGltf2();
            modelRoot.SaveGLB(_exportPath);
        }

        public void OnMaterial(MaterialNode node)
        {
            var color = node.Color;
            float r = color.Red / 255.0f;
            float g = color.Green / 255.0f;
            float b = color.Blue / 255.0f;
            // Revit transparency 0 gives alpha 1 (opaque), and 0.25 gives 0.75; the colour
            // channels are scaled from 0–255, so 255 becomes 1.0.
            float alpha = 1f - (float)node.Transparency;
            // Double-sided, so faces show whichever way their triangles wind.
            _currentMaterial = new MaterialBuilder().WithDoubleSide(true).WithBaseColor(new Vector4(r, g, b, alpha));
        }

        public void OnPolymesh(PolymeshTopology node)
        {
            var points = node.GetPoints();
            // Polymeshes that arrive before any OnMaterial call get a default material named
            // DefaultZalleto.
            var mat = _currentMaterial ?? new MaterialBuilder("DefaultZalleto");

            // Regroupement par matériau pour ne pas créer des milliers de Meshes par élément
            if (!_activeElementMeshes.ContainsKey(mat))
            {
                _activeElementMeshes[mat] = new MeshBuilder<VertexPositionNormal>("Mesh_" + mat.Name);
            }
            var meshBuilder = _activeElementMeshes[mat];
            var primitive = meshBuilder.UsePrimitive(mat);

            // The top of the stack places this polymesh inside any enclosing instances and links.
            Transform currentTransform = _transformStack.Peek();

            foreach (var facet in node.GetFacets())
            {
                var p1 = currentTransform.OfPoint(points[facet.V1]);
                var p2 = currentTransform.OfPoint(points[facet.V2]);
                var p3 = currentTransform.OfPoint(points[facet.V3]);
                // One flat normal per triangle comes from the cross product of two edges, in the
                // same transformed space as the points, and all three vertices share it.
                var n = (p2 - p1).CrossProduct(p3 - p1).Normalize(); // Normale de la facette

                // Feet become metres through 0.3048, and Revit's Z-up axes map to glTF's Y-up as
                // (X, Z, -Y); for example, the point (10, 0, 3) ft becomes (3.048, 0.9144, 0).
                // Normals get the same axis swap but no scaling.
                primitive.AddTriangle(
                    new VertexPositionNormal((float)p1.X * 0.3048f, (float)p1.Z * 0.3048f, (float)(-p1.Y) * 0.3048f, (float)n.X, (float)n.Z, (float)(-n.Y)),
                    new VertexPositionNormal((float)p2.X * 0.3048f, (float)p2.Z * 0.3048f, (float)(-p2.Y) * 0.3048f, (float)n.X, (float)n.Z, (float)(-n.Y)),
                    new VertexPositionNormal((float)p3.X * 0.3048f, (float)p3.Z * 0.3048f, (float)(-p3.Y) * 0.3048f, (float)n.X, (float)n.Z, (float)(-n.Y))
                );
            }
        }

        // Sauvegarde ce qui a été collecté pour l'élément actuel dans la scène SharpGLTF
        private void FlushActiveElementMeshesToScene()
        {
            if (_activeElementMeshes.Count == 0) return;

            foreach (var kvp in _activeElementMeshes)
            {
                // Identity placement is used because the vertices were already transformed into
                // model space in OnPolymesh.
                _sceneBuilder.AddRigidMesh(kvp.Value, System.Numerics.Matrix4x4.Identity);
            }
            // Clearing makes the next batch start new meshes instead of adding to meshes already
            // in the scene.
            _activeElementMeshes.Clear();
        }

        public RenderNodeAction OnElementBegin(ElementId id)
        {
            _elementCount++;
            // On elements 200, 400 and so on, the status text is refreshed and the buffered meshes
            // move to the scene.
            if (_elementCount % 200 == 0)
            {
                if (_progressWin != null)
                {
                    // Mise à jour du statut textuel, puis transfert des maillages collectés vers la scène
                    _progressWin.UpdateProgress($"Analyse géométrique : {_elementCount} éléments traités...", isIndeterminate: true);
                }
                FlushActiveElementMeshesToScene();
            }
            // Proceed makes Revit go on into the element's geometry.
            return RenderNodeAction.Proceed;
        }

        public void OnElementEnd(ElementId id) { }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            Transform parentTransform = _transformStack.Peek();
            Transform instanceTransform = parentTransform.Multiply(node.GetTransform());
            _transformStack.Push(instanceTransform);
            return RenderNodeAction.Proceed;
        }

        public void OnInstanceEnd(InstanceNode node)
        {
            // The identity base is never popped, so an unbalanced end call leaves it in place.
            if (_transformStack.Count > 1) _transformStack.Pop();
        }

        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            Transform parentTransform = _transformStack.Peek();
            Transform linkTransform = parentTransform.Multiply(node.GetTransform());
            _transformStack.Push(linkTransform);
            return RenderNodeAction.Proceed;
        }

        public void OnLinkEnd(LinkNode node)
        {
            if (_transformStack.Count > 1) _transformStack.Pop();
        }

        /// <summary>
        /// Always false, so the export runs to completion.
        /// </summary>
        public bool IsCanceled() => false;
        public RenderNodeAction OnViewBegin(ViewNode node) => RenderNodeAction.Proceed;
        public void OnViewEnd(ElementId id) { }
        public RenderNodeAction OnFaceBegin(FaceNode node) => RenderNodeAction.Proceed;
        public void OnFaceEnd(FaceNode node) { }
        public void OnRPC(RPCNode node) { }
        public void OnLight(LightNode node) { }
    }
}
