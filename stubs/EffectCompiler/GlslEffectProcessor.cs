// Stand-in for MonoGame's effect compiler (mgfxc), which needs Wine and Windows' shader compiler on
// Linux. It builds an effect from GLSL source into the MGFX bytes (version 11, OpenGL profile)
// that MonoGame's Effect class reads, and hands them to the usual effect content writer.
//
// Source layout: "#technique Name", then lines shared by both stages, then "#vertex" and
// "#fragment" sections. "#if NAME" ... "#endif" keeps its lines only when NAME is among the
// Defines parameter (names separated by ','). Uniforms of type float, vec3, vec4 and mat4 become the effect's parameters and
// are packed into one vec4 array per stage; sampler2D and samplerCube uniforms become texture
// parameters. Vertex attributes are named by their usage and index, e.g. "TextureCoordinate1".
// Matrices arrive as XNA stores them, so a vertex shader writes "vec4(position, 1.0) * Matrix".

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace EffectCompiler
{
    [ContentProcessor(DisplayName = "GLSL Effect - stand-in")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        private const int MgfxVersion = 11;
        private const int OpenGLProfile = 0;

        /// <summary>
        /// A uniform of any other type, or an array, does not match, so its line stays as written
        /// and gives no effect parameter, whereas MonoGame's compiler makes parameters of the
        /// effect's constants.
        /// </summary>
        private static readonly Regex UniformPattern =
            new(@"^\s*uniform\s+(float|vec3|vec4|mat4|sampler2D|samplerCube)\s+(\w+)\s*;\s*$");
        private static readonly Regex AttributePattern = new(@"^\s*attribute\s+\w+\s+([A-Za-z]+)(\d+)\s*;\s*$");

        public string Defines { get; set; } = "";

        private class Parameter
        {
            public string Name;
            public string Type;
        }

        private class Stage
        {
            public bool IsVertex;
            public string Code;
            public readonly List<(string Name, int Offset)> Constants = new();
            public readonly List<(string Name, bool IsCube)> Samplers = new();
            public readonly List<(string Name, VertexElementUsage Usage, int Index)> Attributes = new();
            public int ConstantBuffer = -1;
        }

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            string technique = null;
            var common = new StringBuilder();
            var vertex = new StringBuilder();
            var fragment = new StringBuilder();
            var section = common;

            foreach (var line in Preprocess(input.EffectCode))
            {
                if (line.StartsWith("#technique "))
                    technique = line.Substring("#technique ".Length).Trim();
                else if (line.Trim() == "#vertex")
                    section = vertex;
                else if (line.Trim() == "#fragment")
                    section = fragment;
                else
                    section.AppendLine(line);
            }

            if (technique == null || vertex.Length == 0 || fragment.Length == 0)
                throw new InvalidContentException("An effect needs #technique, #vertex and #fragment.", input.Identity);

            var parameters = new List<Parameter>();
            var stages = new[]
            {
                Reflect(true, common + vertex.ToString(), parameters),
                Reflect(false, common + fragment.ToString(), parameters),
            };

            // The GLSL is never compiled here, so a mistake in it shows only when the graphics
            // driver compiles the shader at run time, whereas MonoGame's effect compiler fails the
            // build on a shader error.
            return new CompiledEffectContent(Write(technique, parameters, stages));
        }

        private IEnumerable<string> Preprocess(string code)
        {
            var defines = Defines.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var skipping = false;

            foreach (var rawLine in code.Replace("\r", "").Split('\n'))
            {
                var trimmed = rawLine.Trim();
                // An "#if" only tests whether one name is in Defines, and any "#endif" ends
                // skipping, so nesting, "#else" and expressions are not handled, unlike the HLSL
                // preprocessing in MonoGame's compiler.
                if (trimmed.StartsWith("#if "))
                {
                    skipping = !defines.Contains(trimmed.Substring(4).Trim());
                    continue;
                }
                if (trimmed == "#endif")
                {
                    skipping = false;
                    continue;
                }
                if (!skipping)
                    yield return rawLine;
            }
        }

        private static Stage Reflect(bool isVertex, string code, List<Parameter> parameters)
        {
            var stage = new Stage { IsVertex = isVertex };
            var arrayName = isVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
            var body = new StringBuilder();
            var slot = 0;

            foreach (var line in code.Split('\n'))
            {
                var uniform = UniformPattern.Match(line);
                var attribute = AttributePattern.Match(line);
                if (uniform.Success)
                {
                    var type = uniform.Groups[1].Value;
                    var name = uniform.Groups[2].Value;
                    if (parameters.All(p => p.Name != name))
                        parameters.Add(new Parameter { Name = name, Type = type });

                    if (type.StartsWith("sampler"))
                    {
                        stage.Samplers.Add((name, type == "samplerCube"));
                        body.AppendLine(line);
                        continue;
                    }

                    stage.Constants.Add((name, slot * 16));
                    var element = $"{arrayName}[{slot}]";
                    body.AppendLine("#define " + name + " " + type switch
                    {
                        "float" => element + ".x",
                        "vec3" => element + ".xyz",
                        "vec4" => element,
                        _ => $"mat4({element}, {arrayName}[{slot + 1}], {arrayName}[{slot + 2}], {arrayName}[{slot + 3}])",
                    });
                    slot += type == "mat4" ? 4 : 1;
                    continue;
                }

                if (isVertex && attribute.Success)
                {
                    var usage = Enum.Parse<VertexElementUsage>(attribute.Groups[1].Value);
                    stage.Attributes.Add((attribute.Groups[1].Value + attribute.Groups[2].Value, usage,
                        int.Parse(attribute.Groups[2].Value)));
                }
                body.AppendLine(line);
            }

            var header = slot > 0 ? $"uniform vec4 {arrayName}[{slot}];\n" : "";
            if (isVertex)
            {
                // MonoGame's OpenGL backend sets posFixup to flip render targets and shift half a
                // pixel; clip depth goes from Direct3D's 0..w to OpenGL's -w..w.
                header += "uniform vec4 posFixup;\n";
                body.Replace("void main()", "void ShaderMain()");
                body.AppendLine("void main()\n{\n    ShaderMain();\n" +
                                "    gl_Position.y = gl_Position.y * posFixup.y;\n" +
                                "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
                                "    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}");
            }
            stage.Code = header + body;
            return stage;
        }

        private static byte[] Write(string technique, List<Parameter> parameters, Stage[] stages)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            int IndexOf(string name) => parameters.FindIndex(p => p.Name == name);

            var buffers = stages.Where(s => s.Constants.Count > 0).ToList();
            writer.Write(buffers.Count);
            for (var b = 0; b < buffers.Count; b++)
            {
                var stage = buffers[b];
                stage.ConstantBuffer = b;
                writer.Write(stage.IsVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
                writer.Write((short)(stage.Constants.Max(c => c.Offset) +
                                     (parameters[IndexOf(stage.Constants.Last().Name)].Type == "mat4" ? 64 : 16)));
                writer.Write(stage.Constants.Count);
                foreach (var (name, offset) in stage.Constants)
                {
                    writer.Write(IndexOf(name));
                    writer.Write((ushort)offset);
                }
            }

            writer.Write(stages.Length);
            foreach (var stage in stages)
            {
                var code = Encoding.ASCII.GetBytes(stage.Code);
                writer.Write(stage.IsVertex);
                writer.Write(technique);
                writer.Write(stage.IsVertex ? "vertex" : "fragment");
                writer.Write(code.Length);
                writer.Write(code);
                writer.Write((byte)stage.Samplers.Count);
                // Samplers get no sampler state from the effect, so filtering and addressing come
                // only from what the game sets, unlike MonoGame's compiler, which keeps a
                // sampler_state block.
                for (var s = 0; s < stage.Samplers.Count; s++)
                {
                    writer.Write((byte)(stage.Samplers[s].IsCube ? 1 : 0));
                    writer.Write((byte)s); // texture slot
                    writer.Write((byte)s); // sampler slot
                    writer.Write(false); // no sampler state of its own
                    writer.Write(stage.Samplers[s].Name);
                    writer.Write((byte)IndexOf(stage.Samplers[s].Name));
                }
                writer.Write((byte)(stage.ConstantBuffer < 0 ? 0 : 1));
                if (stage.ConstantBuffer >= 0)
                    writer.Write((byte)stage.ConstantBuffer);
                writer.Write((byte)stage.Attributes.Count);
                foreach (var (name, usage, index) in stage.Attributes)
                {
                    writer.Write(name);
                    writer.Write((byte)usage);
                    writer.Write((byte)index);
                    writer.Write((short)0);
                }
            }

            writer.Write(parameters.Count);
            foreach (var parameter in parameters)
            {
                var (parameterClass, type, rows, columns) = parameter.Type switch
                {
                    "float" => (EffectParameterClass.Scalar, EffectParameterType.Single, 1, 1),
                    "vec3" => (EffectParameterClass.Vector, EffectParameterType.Single, 1, 3),
                    "vec4" => (EffectParameterClass.Vector, EffectParameterType.Single, 1, 4),
                    "mat4" => (EffectParameterClass.Matrix, EffectParameterType.Single, 4, 4),
                    "samplerCube" => (EffectParameterClass.Object, EffectParameterType.TextureCube, 0, 0),
                    _ => (EffectParameterClass.Object, EffectParameterType.Texture2D, 0, 0),
                };
                writer.Write((byte)parameterClass);
                writer.Write((byte)type);
                writer.Write(parameter.Name);
                writer.Write(""); // semantic
                writer.Write(0); // annotations
                writer.Write((byte)rows);
                writer.Write((byte)columns);
                writer.Write(0); // elements
                writer.Write(0); // struct members
                // Every parameter starts at zero, unlike MonoGame's compiler, which writes the
                // initial values an HLSL effect gives.
                for (var i = 0; i < rows * columns; i++)
                    writer.Write(0f);
            }

            // One technique with one pass and no render states is written, while MonoGame's
            // compiler writes every technique and pass with the states they set.
            writer.Write(1); // techniques
            writer.Write(technique);
            writer.Write(0); // annotations
            writer.Write(1); // passes
            writer.Write("P0");
            writer.Write(0); // annotations
            writer.Write(0); // vertex shader
            writer.Write(1); // pixel shader
            writer.Write(false); // blend state
            writer.Write(false); // depth-stencil state
            writer.Write(false); // rasterizer state
            var body = stream.ToArray();

            using var result = new MemoryStream();
            using var header = new BinaryWriter(result);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            header.Write((byte)MgfxVersion);
            header.Write((byte)OpenGLProfile);
            header.Write(body.Aggregate(17, (hash, b) => unchecked(hash * 31 + b))); // effect cache key
            header.Write(body);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            return result.ToArray();
        }
    }
}
