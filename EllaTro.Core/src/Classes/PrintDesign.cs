/*
 * Holds one stored print design: its document type, name, default flag, query text, layout string
 * and creation and update times.
 */
using System;

namespace EllaTro.Core.Classes
{
    public class PrintDesign
    {
        public string BelgeTipi { get; set; }
        public string DesignName { get; set; }
        public bool IsDefault { get; set; }
        public string SqlText { get; set; }
        public string LayoutBase64 { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
