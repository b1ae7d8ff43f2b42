using System.Collections.Generic;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.Common.DataModel
{
    /// <summary>Constants shared by the External Data and External Model parts.</summary>
    public static class ExternalLoadConstants
    {
        /// <summary>The key under which a setup's data objects are kept in its container.</summary>
        public const string MagicKey = "Melmedex.ExternalLoad";

        /// <summary>How many lines of a file the preview reads.</summary>
        public const int LinesToPreview = 10;

        /// <summary>The External Model application sources that FEParserHelper knows.</summary>
        public const string ApplicationSourceMapdl = Melmedex.ExternalModel.Core.FEParserHelper.Mapdl;
        public const string ApplicationSourceAbaqus = Melmedex.ExternalModel.Core.FEParserHelper.Abaqus;
    }

    /// <summary>Groups of format types.</summary>
    public static class OutputFormatTypeLists
    {
        /// <summary>Trace formats: geometry traces that have no columns and no tabular preview.</summary>
        public static readonly IList<FormatType> TraceFileDataTypes = new List<FormatType>
        {
            FormatType.Tgz, FormatType.Brd, FormatType.Mcm, FormatType.Sip, FormatType.Anf,
            FormatType.Bool, FormatType.Cond, FormatType.Coord, FormatType.Surface
        }.AsReadOnly();
    }
}
