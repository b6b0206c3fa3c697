/*
 * Holds process-wide static settings: the MES connection string, a print URL, a demo-mode flag and
 * a table of string arrays by key.
 */
using System.Collections.Generic;

namespace MesDataFunction
{
    public class PP
    {
        public static string ConnectionString_MES { get; set; }
        public static string PrintURL { get; set; }
        public static int IsDemoMesServer { get; set; }

        public static Dictionary<string, string[]> SpecialOpList { get; set; }

    }
}
