/*
 * Parses a comma-separated list of five-part dotted entries into MappingRow values, in the order
 * given.
 */
using System;

namespace FieldsHelper
{
    public struct MappingRow
    {
        public string DataSet;
        public string DataTable;
        public string DataField;
        public string FilterField;
        public string FilterValue;
    }

    public class MoreMapping
    {
        MappingRow[] mappings;

        public MoreMapping(string init)
        {
            var mapParts = init.Split(',');

            // "DS.T.F.FF.V" gives DataSet "DS", DataTable "T", DataField "F", FilterField "FF" and
            // FilterValue "V". An entry with fewer than five parts throws
            // IndexOutOfRangeException; extra parts are ignored.
            mappings = new MappingRow[mapParts.Length];


            for (int i = 0; i < mapParts.Length; i++)
            {
                var mapPart = mapParts[i];
                var parts = mapPart.Split('.');

                // Indexing a struct array refers to the element itself, so these assignments
                // change the stored row, not a copy.
                mappings[i].DataSet = parts[0];
                mappings[i].DataTable = parts[1];
                mappings[i].DataField = parts[2];
                mappings[i].FilterField = parts[3];
                mappings[i].FilterValue = parts[4];
            }
        }

        /// <summary>
        /// Returns the internal array itself, so changes made by a caller show up here.
        /// </summary>
        public MappingRow[] Mappings { get { return mappings; } }
    }
}
