/*
 * Bundles hashtables and tables as public fields with no behavior; each starts null until a caller
 * assigns it.
 */
using System.Collections;
using System.Data;

namespace MesServerWork
{
    public class QualityDataSaveList
    {
        public Hashtable valueList;
        public DataTable BasicDataTagValue;
        public DataTable BasicDataTagValueUpDown;
        public Hashtable hashtable_EngineTypeID;
        public Hashtable hashtable_tagTable_OpName_SaveData;
    }
}
