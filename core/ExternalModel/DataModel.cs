using System.Collections.Generic;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;

namespace Melmedex.ExternalModel.Core
{
    /// <summary>
    /// How the nodes and elements of an external model are renumbered when it is imported.
    /// </summary>
    public enum NodeAndElementRenumberingMethodType
    {
        Automatic,
        Offset
    }
}

namespace Melmedex.ExternalModel.Core.DataModel
{
    using Melmedex.ExternalModel.Core;

    /// <summary>
    /// The data of an External Model setup: its files, in row order.
    /// </summary>
    public class ExternalModelData : DataObject
    {
        public List<DataReference> FilesData { get; set; } = new List<DataReference>();
    }

    /// <summary>
    /// One file of an External Model setup.
    /// </summary>
    public class ExternalModelFileData : DataObject
    {
        /// <summary>The host file entity (its Location is the path).</summary>
        public DataReference File { get; set; }

        public DataReference FileDataProperty { get; set; }

        public string Description { get; set; } = string.Empty;
    }

    /// <summary>
    /// The import settings of one External Model file.
    /// </summary>
    public class ExternalModelFileDataProperty : DataObject
    {
        public string FileIdentifier { get; set; }

        /// <summary>A key of FEParserHelper.ParserNodes.</summary>
        public string ApplicationSource { get; set; }

        /// <summary>ExternalModelSupportFileData entities (Abaqus sources only).</summary>
        public List<DataReference> SupportingFiles { get; set; } = new List<DataReference>();

        /// <summary>Internal unit-system name; empty until the user chooses one.</summary>
        public string UnitSystem { get; set; } = string.Empty;

        public bool ProcessNodalComponents { get; set; } = true;
        public string NodalComponentKey { get; set; } = string.Empty;
        public bool ProcessElementComponents { get; set; } = true;
        public string ElementComponentKey { get; set; } = string.Empty;
        public bool ProcessFaceComponents { get; set; } = true;
        public string FaceComponentKey { get; set; } = string.Empty;
        public bool ProcessModelData { get; set; }
        public bool ProcessMesh200FromCdb { get; set; }

        public NodeAndElementRenumberingMethodType NodeAndElementRenumberingMethod { get; set; } = NodeAndElementRenumberingMethodType.Automatic;
        public int NodeOffset { get; set; }
        public int ElementOffset { get; set; }
        public int NumberOfCopies { get; set; }
        public bool TransformOriginal { get; set; }

        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double OriginZ { get; set; }
        public string OriginXUnit { get; set; } = string.Empty;
        public string OriginYUnit { get; set; } = string.Empty;
        public string OriginZUnit { get; set; } = string.Empty;

        public double ThetaXY { get; set; }
        public double ThetaYZ { get; set; }
        public double ThetaZX { get; set; }
        public string ThetaXYUnit { get; set; } = string.Empty;
        public string ThetaYZUnit { get; set; } = string.Empty;
        public string ThetaZXUnit { get; set; } = string.Empty;
    }

    /// <summary>
    /// A supporting file of an External Model file.
    /// </summary>
    public class ExternalModelSupportFileData : DataObject
    {
        public DataReference File { get; set; }

        public string FileIdentifier { get; set; }

        public string Description { get; set; } = string.Empty;
    }
}
