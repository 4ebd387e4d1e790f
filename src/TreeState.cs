/*
 * Holds a tree of view nodes, each with an id, a category, an expanded flag and an ordered list of
 * child nodes. Callers build the tree with the AddChild methods, query it by id or category,
 * deep-copy it with Clone, and write it out as nested XML elements.
 */
namespace ZenriVel.Sequence
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml;

    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class TreeState
    {
        /// <summary>
        /// Element name given to every node that WriteXmlChildren writes.
        /// </summary>
        public const string XmlTag = "ViewMember";
        public TreeState(string id, GridItemCategory category, bool isExpanded)
        {
            Id = id;
            Category = category;
            IsExpanded = isExpanded;
        }
        public string Id { get; }
        public GridItemCategory Category { get; }
        public bool IsExpanded { get; }
        public int ChildCount { get { return children.Count; } }
        public IEnumerable<TreeState> Children { get { return children; } }
        public TreeState AddChild(string newId, GridItemCategory category, bool isExpanded)
        {
            TreeState child = new TreeState(newId, category, isExpanded);
            children.Add(child);
            return child;
        }
        /// <summary>
        /// Adds the given instance itself, not a copy, so changes made to it later show up in this
        /// tree too.
        /// </summary>
        public void AddChild(TreeState newchild)
        {
            children.Add(newchild);
        }
        /// <summary>
        /// Returns how many ids were enumerated; duplicate ids are added again, not rejected.
        /// </summary>
        public int AddChildren(IEnumerable<string> newIds, GridItemCategory category, bool isExpanded)
        {
            int count = 0;
            foreach (string newId in newIds)
            {
                children.Add(new TreeState(newId, category, isExpanded));
                count++;
            }

            return count;
        }
        public bool TryGetChild(string id, [NotNullWhen(true)] out TreeState node)
        {
            node = GetChild(id);
            return node != null;
        }
        /// <summary>
        /// Searches direct children only and returns the first match, or null when none matches.
        /// </summary>
        public TreeState GetChild(string id)
        {
            return children.Find(ts => ts.Id == id);
        }
        public TreeState GetChild(GridItemCategory category)
        {
            return children.Find(ts => ts.Category == category);
        }
        /// <summary>
        /// Lazy depth-first pre-order walk that includes this node itself when its category
        /// matches, then every descendant that matches.
        /// </summary>
        public IEnumerable<TreeState> GetAll(GridItemCategory category)
        {
            if (Category == category)
            {
                yield return this;
            }

            foreach (TreeState node in children)
            {
                foreach (TreeState child in node.GetAll(category))
                {
                    yield return child; //check recursively
                }
            }
        }
        public bool HasChild(string id)
        {
            return children.Exists(t => t.Id == id);
        }

        /// <summary>
        /// Removes matching direct children only; deeper descendants with those ids stay.
        /// </summary>
        public void RemoveChildrenById(string[] ids)
        {
            children.RemoveAll(ts => ids.Contains(ts.Id));
        }
        public TreeState Clone()
        {
            // MemberwiseClone would leave the copy sharing this node's children list, so the next
            // line gives it its own list before each child is cloned in turn.
            TreeState c = (TreeState)MemberwiseClone();
            c.children = new List<TreeState>();
            foreach (TreeState child in children)
            {
                c.children.Add(child.Clone());
            }

            return c;
        }
        public void Clear()
        {
            children.Clear();
        }

        /// <summary>
        /// Writes only the children, not this node, so the caller writes the enclosing element; a
        /// null Id is written as an empty string, and expand is omitted when false.
        /// </summary>
        internal void WriteXmlChildren(XmlWriter writer)
        {
            foreach (TreeState node in children)
            {
                writer.WriteStartElement(XmlTag);
                writer.WriteAttributeString("id", node.Id ?? string.Empty);
                writer.WriteAttributeString("category", node.Category.ToString());
                if (node.IsExpanded)
                {
                    writer.WriteAttributeString("expand", "1");
                }

                node.WriteXmlChildren(writer);
                writer.WriteEndElement();
            }
        }

        private List<TreeState> children = new List<TreeState>();
    }
}
