/*
 * Wraps a list of StructElement entries. The list-taking constructor stores the caller's list
 * itself rather than a copy, and Elements exposes that same list.
 */
using System.Collections.Generic;

namespace XDOP.Core
{
    public class Struct
    {
        public List<StructElement> Elements => elements;
        private List<StructElement> elements;

        public Struct(List<StructElement> elements)
        {
            this.elements = elements;
        }

        public Struct()
        {
            this.elements = new List<StructElement>();
        }
    }
}
