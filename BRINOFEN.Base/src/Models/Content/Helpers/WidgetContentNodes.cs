/*
 * Holds a single node id and a list of node ids for widget content.
 */
using System.Collections.Generic;

namespace BRINOFEN.Base.Models.Content.Helpers
{
    public class WidgetContentNodes
    {
        public string SingleNode { get; set; }
        public List<string> MultipleNodes { get; set; }
    }
}
