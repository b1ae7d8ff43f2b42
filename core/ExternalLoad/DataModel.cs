using System;
using System.Collections.Generic;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;

namespace Melmedex.ExternalLoad.Core.DataModel
{
    /// <summary>
    /// How the values of an external data file are laid out. Spellings used by the code for the same
    /// format are aliases of one value.
    /// </summary>
    public enum FormatType
    {
        Delimited,
        UserDefined,
        UserDefinedFormat = UserDefined,
        AXDT,
        Axdt = AXDT,
        ANSYSAXDT = AXDT,
        CDB,
        MAPDLCDB = CDB,
        Tgz,
        Brd,
        Mcm,
        Sip,
        Anf,
        Bool,
        Cond,
        Coord,
        Surface,
        OtherFormat,
        CSV,
        TSV,
        Table,
        ANSYSAFD = AXDT,
        TableMetric = Table + 2,
        FLUENTUNSTRUCTURED,
        FLUENTSTRUCTURED,
        FLUENTDataFile
    }

    /// <summary>Whether a file's points are two- or three-dimensional.</summary>
    public enum DimensionsType
    {
        TwoD,
        Two = TwoD,
        ThreeD,
        Three = ThreeD,
        _3D = ThreeD
    }

    /// <summary>The character that separates the values of a delimited file.</summary>
    public enum DelimiterType
    {
        Comma,
        Semicolon,
        Space,
        Tab,
        UserDefined,
        Other = UserDefined
    }

    /// <summary>The coordinate system of a file's points; in a cylindrical system Y is an angle.</summary>
    public enum CoordinateSystemType
    {
        Cartesian,
        Cylindrical,
        Polar = Cylindrical
    }

    /// <summary>Whether values at corner nodes are averaged onto the midside nodes.</summary>
    public enum VariableConversionOption
    {
        NoConversions,
        AverageCornerNodesToMidSideNodes
    }

    /// <summary>The data of an External Data setup: its files, in row order.</summary>
    public class ExternalLoadData : DataObject
    {
        public List<DataReference> FilesData { get; set; } = new List<DataReference>();
    }

    /// <summary>One file of an External Data setup.</summary>
    public class ExternalLoadFileData : DataObject
    {
        /// <summary>The host file entity (its Location is the path).</summary>
        public DataReference File { get; set; }

        public DataReference FileDataProperty { get; set; }

        public bool Master { get; set; }

        public string Description { get; set; } = string.Empty;

        /// <summary>Last write time of the file when its columns were last read.</summary>
        public DateTime FileTimeStamp { get; set; }
    }

    /// <summary>The settings of one External Data file and its columns.</summary>
    public class ExternalLoadFileDataProperty : DataObject
    {
        public string FileIdentifier { get; set; } = string.Empty;
        public FormatType FormatType { get; set; } = FormatType.Delimited;
        public DimensionsType Dimensions { get; set; } = DimensionsType.ThreeD;
        public int StartImportAtLine { get; set; } = 1;
        public DelimiterType DelimiterType { get; set; } = DelimiterType.Comma;
        public string DelimiterCharacter { get; set; } = ",";
        public string FormatString { get; set; } = string.Empty;
        public string LengthUnit { get; set; } = string.Empty;
        public CoordinateSystemType CoordinateSystemType { get; set; } = CoordinateSystemType.Cartesian;
        public bool MaterialFieldData { get; set; }
        public VariableConversionOption ConversionOption { get; set; } = VariableConversionOption.NoConversions;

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

        /// <summary>Scale expressions: a constant or a function of X, Y and Z.</summary>
        public string ScaleX { get; set; } = "1";
        public string ScaleY { get; set; } = "1";
        public string ScaleZ { get; set; } = "1";
        public bool ScaleXValid { get; set; } = true;
        public bool ScaleYValid { get; set; } = true;
        public bool ScaleZValid { get; set; } = true;
        public string ScaleXToolTip { get; set; } = string.Empty;
        public string ScaleYToolTip { get; set; } = string.Empty;
        public string ScaleZToolTip { get; set; } = string.Empty;

        /// <summary>AXDT section shown: empty for "Data", or "Face Data".</summary>
        public string SectionName { get; set; } = string.Empty;

        /// <summary>1-based line of the AXDT "Data" section header; 0 when the file has none.</summary>
        public int AxdtDataSection { get; set; }

        /// <summary>1-based line of the AXDT "Face Data" section header; 0 when the file has none.</summary>
        public int AxdtFaceDataSection { get; set; }

        /// <summary>ExternalLoadColumnData entities, in column order (AXDT: section by section).</summary>
        public List<DataReference> ColumnsData { get; set; } = new List<DataReference>();

        /// <summary>ExternalLoadSupportFileData entities.</summary>
        public List<DataReference> SupportingFiles { get; set; } = new List<DataReference>();
    }

    /// <summary>One column of an External Data file.</summary>
    public class ExternalLoadColumnData : DataObject
    {
        public string DataType { get; set; } = "Unknown";
        public string Unit { get; set; } = string.Empty;
        public string Identifier { get; set; } = string.Empty;

        /// <summary>The unit the file itself names for the column (AXDT), else empty.</summary>
        public string UnknownFileUnit { get; set; } = string.Empty;

        /// <summary>The AXDT section of the column ("Data" or "Face Data"); empty for other files.</summary>
        public string SectionName { get; set; } = string.Empty;
    }

    /// <summary>A supporting file (e.g. the .info file of a trace file) of an External Data file.</summary>
    public class ExternalLoadSupportFileData : DataObject
    {
        public DataReference File { get; set; }
        public string FileIdentifier { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }

    /// <summary>Property names of ExternalLoadData.</summary>
    public static class ExternalLoadDataProperties
    {
        public const string FilesData = nameof(ExternalLoadData.FilesData);
    }

    /// <summary>Property names of ExternalLoadFileData.</summary>
    public static class FileDataProperties
    {
        public const string File = nameof(ExternalLoadFileData.File);
        public const string FileDataProperty = nameof(ExternalLoadFileData.FileDataProperty);
        public const string Master = nameof(ExternalLoadFileData.Master);
        public const string Description = nameof(ExternalLoadFileData.Description);
    }

    /// <summary>Property names of ExternalLoadFileDataProperty.</summary>
    public static class ExternalLoadFileDataProperties
    {
        public const string FileIdentifier = nameof(ExternalLoadFileDataProperty.FileIdentifier);
        public const string FormatType = nameof(ExternalLoadFileDataProperty.FormatType);
    }

    /// <summary>Property names of ExternalLoadColumnData.</summary>
    public static class ExternalLoadColumnDataProperties
    {
        public const string DataType = nameof(ExternalLoadColumnData.DataType);
    }

    /// <summary>Property names of ExternalLoadSupportFileData.</summary>
    public static class ExternalLoadSupportFileDataProperties
    {
        public const string File = nameof(ExternalLoadSupportFileData.File);
        public const string FileIdentifier = nameof(ExternalLoadSupportFileData.FileIdentifier);
        public const string Description = nameof(ExternalLoadSupportFileData.Description);
    }
}
