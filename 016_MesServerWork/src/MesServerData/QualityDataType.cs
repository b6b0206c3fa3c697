namespace MesServerWork
{
    /// <summary>
    /// One quality tag's reading: what the tag is and the value read. A struct: handlers change a
    /// copy and store it back.
    /// </summary>
    public struct QualityDataType
    {
        public string tagID;
        public int tagTypeID;
        public int isGoodBad;
        public int tagQuality;
        public int tagValueType;
        public int tagOrderBy;
        public int tagItemOrderBy;
        public int tagProperty;
        public string opName;
        public object tagValue;
    }
}

namespace MesServerData
{
    /// <summary>
    /// A judgement or quality not yet made.
    /// </summary>
    public enum Dimension
    {
        IsNone = 0
    }
}

namespace SupportClass
{
    /// <summary>
    /// The kind of a tag (TagTypeID in the tag table); counters are read as integers.
    /// </summary>
    public enum ReadTypeForTagTrace
    {
        PPMOverCount = 1
    }
}
