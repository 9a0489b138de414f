// Stand-in for the host server: the micro data model, a plain tree of named nodes and values.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.HostCoreServer.Data
{
    public abstract class Element
    {
        protected Element(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class NodeElement : Element, IEnumerable<Element>
    {
        private readonly List<Element> elements;

        /// <param name="readOnly">Whether the host may edit the node; the stand-in edits no micro data model.</param>
        public NodeElement(string name, IEnumerable<Element> elements, bool readOnly = false)
            : base(name)
        {
            this.elements = elements.ToList();
        }

        public Element this[int index]
        {
            get { return elements[index]; }
        }

        public Element this[string name]
        {
            get { return elements.First(element => element.Name == name); }
        }

        public T GetItem<T>(int index) where T : Element
        {
            return (T)elements[index];
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ValueElement<T> : Element
    {
        public ValueElement(string name, T value)
            : base(name)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
