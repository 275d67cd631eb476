using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MelsaRia
{
    /// <summary>
    /// Helpers shared by the licensing wrappers: the security offset and the XML parameter tag.
    /// </summary>
    public static class Shafer
    {
        /// <summary>
        /// The offset that the native results carry for the given security value and the X, Y and
        /// Z values of the product; the same four values always give the same offset.
        /// </summary>
        public static uint CalculateSecurityOffSet(uint securityValue, uint x, uint y, uint z)
        {
            return (uint)(((ulong)securityValue * x + (ulong)y * z) % 1000);
        }

        /// <summary>
        /// Builds the XML document &lt;tagName&gt;&lt;Key&gt;value&lt;/Key&gt;…&lt;/tagName&gt;, with
        /// the values escaped.
        /// </summary>
        public static string ConstructXMLVariableTag(Dictionary<string, string> parameters, string tagName)
        {
            return new XElement(tagName, parameters.Select(p => new XElement(p.Key, p.Value)))
                .ToString(SaveOptions.DisableFormatting);
        }
    }
}
