/*
 * Data shapes describing a query as select columns, join entries and filter conditions.
 */
using System.Collections.Generic;
using System.Web;

namespace EvveDor.Pico.WebPortal.Models
{
    public class QueryModel
    {
        public List<string> Select { get; set; }
        public List<QJoin> Join { get; set; }
        public List<QWhere> Where { get; set; }
    }

    public class QWhere
    {
        public string Column { get; set; }
        /// <summary>
        /// Typed as object, so a filter value of any type fits.
        /// </summary>
        public object Value { get; set; }
        public string Op { get; set; }
    }
}
