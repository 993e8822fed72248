// Remplacement de SharpGLTF.Toolkit (non servi par le registre NuGet d'ici) : la scène à construire,
// convertie en ModelRoot de SharpGLTF.Core, qui écrit le fichier glTF/GLB.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SharpGLTF.Geometry;
using SharpGLTF.Materials;
using SharpGLTF.Memory;
using SharpGLTF.Schema2;

namespace SharpGLTF.Scenes
{
    public class SceneBuilder
    {
        private readonly List<(IMeshBuilder Mesh, Matrix4x4 Transform)> _meshes = new List<(IMeshBuilder, Matrix4x4)>();

        public void AddRigidMesh(IMeshBuilder mesh, Matrix4x4 transform) => _meshes.Add((mesh, transform));

        // Un nœud par maillage ajouté, une primitive par matériau (POSITION et NORMAL entrelacés, indices de triangles)
        public ModelRoot ToGltf2()
        {
            var model = ModelRoot.CreateModel();
            var scene = model.UseScene("Default");
            var materials = new Dictionary<MaterialBuilder, Material>();

            foreach (var (mesh, transform) in _meshes)
            {
                var gltfMesh = model.CreateMesh(mesh.Name);
                foreach (var (materialBuilder, vertices) in mesh.GetPrimitives())
                {
                    if (!materials.TryGetValue(materialBuilder, out var material))
                    {
                        materials[materialBuilder] = material = CreateMaterial(model, materialBuilder);
                    }

                    byte[] data = vertices
                        .SelectMany(v => new[] { v.GetPosition(), v.GetNormal() })
                        .SelectMany(p => new[] { p.X, p.Y, p.Z })
                        .SelectMany(BitConverter.GetBytes).ToArray();
                    var vertexView = model.UseBufferView(data, 0, null, 24, BufferMode.ARRAY_BUFFER);
                    var positions = model.CreateAccessor("POSITION");
                    positions.SetVertexData(vertexView, 0, vertices.Count, AttributeFormat.Float3);
                    var normals = model.CreateAccessor("NORMAL");
                    normals.SetVertexData(vertexView, 12, vertices.Count, AttributeFormat.Float3);

                    byte[] indexData = Enumerable.Range(0, vertices.Count).SelectMany(BitConverter.GetBytes).ToArray();
                    var indices = model.CreateAccessor("INDICES");
                    indices.SetIndexData(model.UseBufferView(indexData, 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER), 0, vertices.Count, IndexEncodingType.UNSIGNED_INT);

                    var primitive = gltfMesh.CreatePrimitive();
                    primitive.SetVertexAccessor("POSITION", positions);
                    primitive.SetVertexAccessor("NORMAL", normals);
                    primitive.SetIndexAccessor(indices);
                    primitive.Material = material;
                }

                var node = scene.CreateNode(mesh.Name);
                node.Mesh = gltfMesh;
                node.LocalMatrix = transform;
            }

            model.MergeBuffers();
            return model;
        }

        private static Material CreateMaterial(ModelRoot model, MaterialBuilder builder)
        {
            var material = model.CreateMaterial(builder.Name);
            material.InitializePBRMetallicRoughness();
            var baseColor = material.FindChannel("BaseColor").Value;
            baseColor.Color = builder.BaseColor;
            material.DoubleSided = builder.DoubleSided;
            // SharpGLTF takes the alpha mode set on the material builder, which is opaque by
            // default. This stub derives the mode from the colour instead, so a base colour with
            // alpha 0.5 gives BLEND and alpha 1 gives OPAQUE.
            material.Alpha = builder.BaseColor.W < 1 ? AlphaMode.BLEND : AlphaMode.OPAQUE;
            return material;
        }
    }
}
