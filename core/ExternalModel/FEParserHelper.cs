using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melmedex.ExternalModel.Core
{
    /// <summary>
    /// A finite element input format that an External Model file can be read as.
    /// </summary>
    public class FEParserNode
    {
        public FEParserNode(string format, params string[] extensions)
        {
            Format = format;
            Extensions = extensions.ToList();
        }

        /// <summary>The format's name, as shown in the file dialog filter.</summary>
        public string Format { get; }

        /// <summary>The file extensions of the format, with their dot (".cdb").</summary>
        public List<string> Extensions { get; }
    }

    /// <summary>
    /// The formats External Model files are read as, keyed by their application source.
    /// </summary>
    public static class FEParserHelper
    {
        public const string Mapdl = "MAPDL";
        public const string Abaqus = "Abaqus";
        public const string Nastran = "NASTRAN";

        /// <summary>Application source → format; the keys are the Application Source options.</summary>
        public static Dictionary<string, FEParserNode> ParserNodes { get; } = new Dictionary<string, FEParserNode>
        {
            { Mapdl, new FEParserNode("MAPDL Input", ".cdb") },
            { Abaqus, new FEParserNode("Abaqus Input", ".inp") },
            { Nastran, new FEParserNode("NASTRAN Bulk Data", ".bdf", ".nas", ".dat") }
        };

        /// <summary>
        /// The application source whose format has the path's extension; the first source when none has it.
        /// </summary>
        public static string GetApplicationSource(string path)
        {
            string extension = Path.GetExtension(path ?? string.Empty);
            foreach (KeyValuePair<string, FEParserNode> node in ParserNodes)
            {
                if (node.Value.Extensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase)))
                {
                    return node.Key;
                }
            }
            return ParserNodes.Keys.First();
        }
    }
}
