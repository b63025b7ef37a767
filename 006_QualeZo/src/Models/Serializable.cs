using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QualeZo.Models;

/// <summary>
/// The model is split into serializable models
/// that can have children and thus a hierarchical structure,
/// that is serialized to XML that can be loaded and saved.
/// The children list never changes (It returns Empty by default)
/// But the actual type of the element can change by overwriting properties
/// or it can just be a container for other serializables.
/// </summary>
public abstract class Serializable
{
    /// <summary>
    /// All serializables are expected to have a strongly typed constructor
    /// </summary>
    /// <param name="parent">The serial parent that should have this in its children</param>
    /// <param name="guid">The guid to use if specified</param>
    protected Serializable(Serializable? parent, string? guid)
    {
        // Runs before the guid is set, so the parent's Children gets this node first and the guid
        // follows.
        ChangeParent(parent);
        if (guid != null)
        {
            Guid = new Guid(guid);
        }
    }

    public static readonly string XMLName;

    /// <summary>
    /// Returns a serialized version of the class
    /// </summary>
    public abstract XElement ToXML();

    /// <summary>
    /// The guid that is used when serializing. One guid per new entity.
    /// Normally generated on-demand if not set, but sometimes set
    /// to reuse guids when serializing from XML and reserializing
    /// </summary>
    public Guid Guid
    {
        get
        {
            // Guid.Empty marks "not yet assigned"; reading the property is enough to create and
            // fix a new guid.
            if (_guid == Guid.Empty)
            {
                _guid = Guid.NewGuid();
            }
            return _guid;
        }
        set { _guid = value; }
    }

    /// <summary>
    /// The parent of the element whose <see cref="XMLChildren"/> should contain this element
    /// Exactly one element should by created with <see cref="RootXML"/> as the parent
    /// All other elements should always have this set and should not be added
    /// to their parents children without setting the parent to the same element
    /// in the same tick (And if it's not added to its children after calling ChangeParent, things wont work properly)
    /// Access to this property is thread safe
    /// </summary>
    public Serializable? Parent { get; private set; }


    /// <summary>
    /// The elements children. Aside from through <see cref="ChangeParent"/>
    /// and <see cref="RemoveFromSerialization"/> it should not be modified.
    /// Usually it just returns the empty array, but in the case of
    /// <see cref="RootXML"/> and <see cref="GroupNode{T}"/> It is used to
    /// serialize other elements
    /// Access to this property is thread safe
    /// </summary>
    public virtual string[] XMLChildren => Array.Empty<string>();

    /// <summary>
    /// The children of the element
    /// Access is thread safe
    /// </summary>
    public List<Serializable> Children { get; } = new List<Serializable>();

    /// <summary>
    /// Children is here to get a hierarchical structure to the data structure,
    /// not for the element to contain its children, so it does not need to be modified.
    /// </summary>
    private readonly object childrenLock = new object();

    /// <summary>
    /// The guid that is used when serializing. One guid per new entity.
    /// </summary>
    private Guid _guid = Guid.Empty;

    /// <param name="child">The child xml node</param>
    protected void AddToChildren(Serializable child)
    {
        lock (childrenLock)
        {
            if (!Children.Contains(child))
            {
                Children.Add(child);
            }
        }
    }

    /// <summary>
    /// Removes a child from the list - does not change the childs parent
    /// </summary>
    protected void RemoveFromChildren(Serializable child)
    {
        lock (childrenLock)
        {
            if (Children.Contains(child))
            {
                Children.Remove(child);
            }
        }
    }

    /// <summary>
    /// Stops serializing the element and its children
    /// </summary>
    public void ClearTree()
    {
        ChangeParent(null);
        // Iterates over a copy because each child's ClearTree detaches it from this node's
        // Children.
        foreach(var child in Children.ToList())
        {
            child?.ClearTree();
        }
    }

    /// <returns>True when an element does not need to exist in the XML</returns>
    public virtual bool ShouldSkipSerialization()
    {
        return false;
    }

    /// <summary>
    /// Serializes the element and all of its children.
    /// Each element should have a guid that is constant for the element for each operation
    /// Is not present in the RootXML Which does not have any attributes
    /// </summary>
    public XElement? SerializeWithChildren()
    {
        // Skipped nodes return null and their whole subtree is left out, even children that would
        // serialize.
        if (ShouldSkipSerialization())
        {
            return null;
        }
        var xml = ToXML();
        if (xml == null)
        {
            return null;
        }
        xml.SetAttributeValue("guid", Guid.ToString());
        // Copied under the lock so recursion below does not hold it while children are added or
        // removed elsewhere.
        List<Serializable> childrenThreadSafe = null;
        lock (childrenLock)
        {
            childrenThreadSafe = Children.ToList();
        }
        foreach (var child in childrenThreadSafe)
        {
            var childXML = child.SerializeWithChildren();
            if (childXML != null)
            {
                xml.Add(childXML);
            }
        }
        return xml;
    }

    /// <summary>
    /// When serialization is no longer needed, it stops serializing all children and its own node. Called on removal of element from the tree.
    /// </summary>
    public virtual void RemoveFromSerialization()
    {
        // Children go first, leaves before parents; each child's ChangeParent(null) edits this
        // list, hence the copy.
        foreach (var child in Children.ToList()) // children list is edited during serialization.
        {
            child.RemoveFromSerialization();
        }
        ChangeParent(null);
    }

    /// <summary>
    /// Adds the child to its own children and removes it from the old one - if there was an old one
    /// </summary>
    /// <param name="_parent">The NEW parent except when its null since that means remove the element 
    /// from serialization</param>
    public void ChangeParent(Serializable? _parent)
    {
        // Same parent is a no-op, so repeated calls never add this twice to Children.
        if (Parent == _parent)
        {
            return;
        }
        if (Parent != null)
        {
            // Old parent is cleared before the new one is set, so a node is never in two parents'
            // Children at once.
            Parent.RemoveFromChildren(this);
        }
        Parent = _parent;
        Parent?.AddToChildren(this);
    }

    /// <summary>
    /// The root refreshes the serialization when its children are invalidated
    /// </summary>
    public virtual void RequestRootXMLRefresh()
    {
        var root = this;
        // Walks up to the topmost node; only a root implementing ICanRefreshXML is refreshed,
        // otherwise nothing happens.
        while (root.Parent != null)
        {
            root = root.Parent;
        }
        if (root is ICanRefreshXML xmlRoot)
        {
            xmlRoot.RequestXMLRefresh();
        }
    }
}
