using System;

namespace SolteVan.Representations
{
    /// <summary>
    /// Names the parser a class implements; the name matches the parser attribute of a portal definition.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ParserAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
