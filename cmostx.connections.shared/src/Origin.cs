/*
 * Holds origin names and property names for one data source and origin type. Both lists start
 * empty and are filled in place.
 */
using System.Collections.Generic;

namespace cmostx.connections.shared
{
    public class Origin
    {
        public List<string> OriginNames
        {
            get;
        } = new List<string>();

        public DataSource Source { get; set; }
        public List<string> PropertyNames
        {
            get;
        } = new List<string>();

        public OriginTypes Type { get; set; }
    }
}
