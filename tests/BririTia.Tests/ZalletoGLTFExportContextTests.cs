using System.IO;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using SharpGLTF.Schema2;
using Xunit;

namespace BririTia.Tests
{
    // Le test joue le rôle de Revit : il appelle le contexte d'export comme le fait CustomExporter
    public class ZalletoGLTFExportContextTests
    {
        private const float Metre = 0.3048f;

        private readonly string _glbPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".glb");
        private readonly ZalletoExportProgress _progress = new ZalletoExportProgress();

        private static PolymeshTopology Triangle() => new PolymeshTopology(
            new[] { new XYZ(1, 2, 3), new XYZ(4, 2, 3), new XYZ(1, 5, 3) },
            new[] { new PolymeshFacet(0, 1, 2) });

        [Fact]
        public void Showroom_GlbEnMetresAvecYVersLeHaut_TransformationDInstanceEtMateriau()
        {
            var context = new ZalletoGLTFExportContext(new Document(), _glbPath, _progress);
            var instance = new InstanceNode(new Transform { Origin = new XYZ(10, 0, 0) });

            context.Start();
            context.OnElementBegin(new ElementId(1));
            context.OnMaterial(new MaterialNode(new Color(255, 0, 0), 0.25));
            context.OnPolymesh(Triangle());
            context.OnInstanceBegin(instance);
            context.OnPolymesh(Triangle());
            context.OnInstanceEnd(instance);
            context.OnPolymesh(Triangle());
            context.OnElementEnd(new ElementId(1));
            context.Finish();

            MeshPrimitive primitive = ModelRoot.Load(_glbPath).LogicalMeshes.Single().Primitives.Single();
            Assert.Equal(3, primitive.GetTriangleIndices().Count());
            var positions = primitive.GetVertexAccessor("POSITION").AsVector3Array();
            Assert.Equal(new Vector3(1 * Metre, 3 * Metre, -2 * Metre), positions[0]);
            Assert.Equal(new Vector3(4 * Metre, 3 * Metre, -2 * Metre), positions[1]);
            Assert.Equal(new Vector3(11 * Metre, 3 * Metre, -2 * Metre), positions[3]);
            Assert.Equal(new Vector3(1 * Metre, 3 * Metre, -2 * Metre), positions[6]);

            Material material = primitive.Material;
            Assert.Equal(new Vector4(1, 0, 0, 0.75f), material.FindChannel("BaseColor").Value.Color);
            Assert.Equal(AlphaMode.BLEND, material.Alpha);
            Assert.True(material.DoubleSided);
            Assert.Equal("Génération et compression de votre fichier Showroom 3D...", _progress.Messages.Last());
        }

        [Fact]
        public void Showroom_FacetteDeMur_NormaleHorizontale()
        {
            var context = new ZalletoGLTFExportContext(new Document(), _glbPath, _progress);

            context.Start();
            context.OnElementBegin(new ElementId(1));
            context.OnPolymesh(new PolymeshTopology(
                new[] { new XYZ(0, 0, 0), new XYZ(1, 0, 0), new XYZ(0, 0, 1) },
                new[] { new PolymeshFacet(0, 1, 2) }));
            context.OnElementEnd(new ElementId(1));
            context.Finish();

            var normals = ModelRoot.Load(_glbPath).LogicalMeshes.Single().Primitives.Single().GetVertexAccessor("NORMAL").AsVector3Array();
            Assert.All(normals, n => Assert.Equal(new Vector3(0, 0, 1), n));
        }

        [Fact]
        public void Showroom_TousLes200Elements_LesMaillagesPassentDansLaScene()
        {
            var context = new ZalletoGLTFExportContext(new Document(), _glbPath, _progress);

            context.Start();
            context.OnMaterial(new MaterialNode(new Color(0, 0, 255), 0));
            for (int i = 1; i <= 250; i++)
            {
                context.OnElementBegin(new ElementId(i));
                context.OnPolymesh(Triangle());
                context.OnElementEnd(new ElementId(i));
            }
            context.Finish();

            ModelRoot model = ModelRoot.Load(_glbPath);
            Assert.Equal(new[] { 199, 51 }, model.LogicalMeshes.Select(m => m.Primitives.Single().GetTriangleIndices().Count()));
            Assert.Equal(2, model.DefaultScene.VisualChildren.Count());
            Assert.Equal(AlphaMode.OPAQUE, model.LogicalMaterials.Single().Alpha);
            Assert.Contains("Analyse géométrique : 200 éléments traités...", _progress.Messages);
        }
    }
}
