// Remplacement de SharpGLTF.Toolkit (non servi par le registre NuGet d'ici) : sommets, maillages et matériaux à construire,
// limités aux membres qu'appelle ZalletoGLTFExportContext. SceneBuilder.ToGltf2 confie l'écriture à SharpGLTF.Core.
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SharpGLTF.Geometry.VertexTypes;
using SharpGLTF.Materials;

namespace SharpGLTF.Geometry.VertexTypes
{
    public interface IVertexGeometry
    {
        Vector3 GetPosition();
        Vector3 GetNormal();
    }

    public struct VertexPositionNormal : IVertexGeometry
    {
        public Vector3 Position;
        public Vector3 Normal;

        public VertexPositionNormal(float px, float py, float pz, float nx, float ny, float nz)
        {
            Position = new Vector3(px, py, pz);
            Normal = new Vector3(nx, ny, nz);
        }

        public Vector3 GetPosition() => Position;
        public Vector3 GetNormal() => Normal;
    }
}

namespace SharpGLTF.Materials
{
    public class MaterialBuilder
    {
        public MaterialBuilder(string name = null) { Name = name; }

        public string Name { get; set; }
        public bool DoubleSided { get; private set; }
        public Vector4 BaseColor { get; private set; } = Vector4.One;

        public MaterialBuilder WithDoubleSide(bool enabled)
        {
            DoubleSided = enabled;
            return this;
        }

        public MaterialBuilder WithBaseColor(Vector4 rgba)
        {
            BaseColor = rgba;
            return this;
        }
    }
}

namespace SharpGLTF.Geometry
{
    // Vue commune des maillages, quel que soit leur type de sommet, pour SceneBuilder
    public interface IMeshBuilder
    {
        string Name { get; }
        IEnumerable<(MaterialBuilder Material, List<IVertexGeometry> Vertices)> GetPrimitives();
    }

    public class MeshBuilder<TVertex> : IMeshBuilder where TVertex : IVertexGeometry
    {
        private readonly Dictionary<MaterialBuilder, PrimitiveBuilder<TVertex>> _primitives = new Dictionary<MaterialBuilder, PrimitiveBuilder<TVertex>>();

        public MeshBuilder(string name = null) { Name = name; }

        public string Name { get; set; }

        // Une primitive par matériau
        public PrimitiveBuilder<TVertex> UsePrimitive(MaterialBuilder material)
        {
            if (!_primitives.TryGetValue(material, out var primitive))
            {
                _primitives[material] = primitive = new PrimitiveBuilder<TVertex>();
            }
            return primitive;
        }

        public IEnumerable<(MaterialBuilder Material, List<IVertexGeometry> Vertices)> GetPrimitives() =>
            _primitives.Select(p => (p.Key, p.Value.Vertices.Cast<IVertexGeometry>().ToList()));
    }

    public class PrimitiveBuilder<TVertex> where TVertex : IVertexGeometry
    {
        internal List<TVertex> Vertices { get; } = new List<TVertex>();

        // Chaque triangle garde ses trois sommets : les indices se suivent
        public void AddTriangle(TVertex a, TVertex b, TVertex c)
        {
            // SharpGLTF merges equal vertices and skips degenerate triangles, but this stub does
            // neither. A primitive given n triangles therefore holds exactly 3n vertices, repeats
            // included.
            Vertices.Add(a);
            Vertices.Add(b);
            Vertices.Add(c);
        }
    }
}
