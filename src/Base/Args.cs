using System.Collections.Generic;

namespace PaintDotNet.Base
{
    /// <summary>
    /// One parameter node: a key, its value (a boxed bool, int, double, enum, string,
    /// List&lt;double&gt; or Mat, as each reader casts it), child parameters and choices.
    /// </summary>
    public class Args
    {
        public string Key { get; set; }

        public object Value { get; set; }

        public List<Args> Lists { get; set; }

        public List<Args> choiseList { get; set; }
    }
}
