using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo.Models.Serialization;
using System.Collections;
using System.Xml.Linq;

namespace QualeZo.Models;

/// <summary>
/// A node in the model that can have multiple children of the same type.
/// Is a list, and has convenience update/remove functions.
/// Each child added with this as its Parent has an ItemChanged event, that just calls the ItemsChanged event with 1 element
/// </summary>
/// <typeparam name="T">A node that should be serializable</typeparam>
public class GroupNode<T> : Serializable, IEnumerable<T> where T : Serializable
{
    /// <returns>Count of children</returns>
    public int Count => Values.Count;
    /// <returns>The name used when serializing to XML</returns>
    public string Name { get; private set; }

    /// <returns>All children in XML</returns>
    public override string[] XMLChildren => childNames;

    /// <summary>
    /// Fires when an item is added, removed, or one of the properties is changed
    /// The items cannot be changed but just added or removed like lists
    /// </summary>
    public event EventHandler<GroupNodeItemsChangedEventArgs<T>>? ItemsChanged;

    /// <param name="name">The name used when serializing to XML</param>
    /// <param name="childName">The XML element name for strongly typed XML elements</param>
    /// <param name="parent">The serializable parent who's XMLChildren should contain this instance</param>
    /// <param name="guid">The guid for serialized items</param>
    public GroupNode(string name, string childName, Serializable? parent, string? guid = null) : this(name, new[] { childName }, parent, guid) { }

    /// <summary>
    /// The list of children
    /// </summary>
    public List<T> Values { get; } = new List<T>();

    /// <summary>
    /// Element names a child may be read under when loading; ToXML never uses them, it only writes
    /// Name.
    /// </summary>
    private readonly string[] childNames;

    /// <param name="name">The name used when serializing to XML</param>
    /// <param name="childNames">The XML element names for strongly typed XML elements</param>
    /// <param name="parent">The serializable parent who's XMLChildren should contain this instance</param>
    /// <param name="guid">The guid for serialized items</param>
    public GroupNode(string name, string[] childNames, Serializable? parent, string? guid = null) : base(parent, guid)
    {
        Name = name;
        this.childNames = childNames;
    }
    /// <returns>An element with Name as its XML element name</returns>
    public override XElement ToXML()
    {
        return new XElement(Name);
    }

    /// <summary>
    /// Adds an element to the list and changes the parent to this
    /// Fires the ItemsChanged event
    /// </summary>
    /// <param name="item">Should be children of exactly this
    /// Should be added before any XML refresh
    /// </param>
    public T Add(T item)
    {
        if (item != null)
        {
            if (!Values.Contains(item))
            {
                Values.Add(item);
            }
            // Reparents whenever the item's parent is not this node, so an item moved in from
            // another parent is pulled out of that parent's Children first.
            if ((Parent != null && item.Parent == null) || item.Parent != this)
            {
                item.ChangeParent(this);
            }
            // Fires even when the item was already in Values, so a repeated Add still raises a
            // Create event for it.
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Create,
                ChangedItems = new[] { item }
            });
        }
        return item;
    }

    /// <summary>
    /// Inserts an element to the list and changes its parent to this
    /// Fires the ItemsChanged event
    /// </summary>
    /// <param name="index">The index to insert at</param>
    /// <param name="item">A single child of exactly this
    /// Should be added before any XML refresh
    /// </param>
    public T Insert(int index, T item)
    {
        if (item != null)
        {
            // Index is only used when the item is new; an item already in the list keeps its
            // position and the index is ignored.
            if (!Values.Contains(item))
            {
                Values.Insert(index, item);
            }
            if ((Parent != null && item.Parent == null) || item.Parent != this)
            {
                item.ChangeParent(this);
            }
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Create,
                ChangedItems = new[] { item }
            });
        }
        return item;
    }

    /// <summary>
    /// Removes the element from the list and changes its parent to null
    /// Fires the ItemsChanged event
    /// </summary>
    public void Remove(T item)
    {
        if (item != null && Values.Contains(item))
        {
            // Detach from the XML tree before the event so listeners see the item already out of
            // serialization but still in Values.
            if (item.Parent != null)
            {
                item.RemoveFromSerialization(); //Remove from XML
            }
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Remove,
                ChangedItems = new[] { item }
            });
            // Removal from Values comes last, so handlers of the Remove event can still find the
            // item in the list.
            Values.Remove(item);
        }
    }

    /// <summary>
    /// Updates the properties of a single child and calls the updator function to get the changed fields
    /// Fires the ItemsChanged event
    /// </summary>
    /// <param name="item">The changed item</param>
    /// <param name="updator">Takes the item and returns an enumerable of PropertyNames that were changed</param>
    public void UpdateOne(T item, Func<T, IEnumerable<string>> updator)
    {
        // The updator runs before anything else and does the actual change; an empty result means
        // no event at all.
        var changedProperties = updator(item);
        if (changedProperties.Any())
        {
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Update,
                ChangedProperties = changedProperties,
                ChangedItems = new[] { item }
            });
        }
    }

    /// <summary>
    /// Updates the properties of many children and calls the updator function to get the changed fields
    /// Fires the ItemsChanged event
    /// Should not be used to affect multiple properties of the same item
    /// Should be used for multiple items undergoing the same transformation
    /// </summary>
    /// <param name="items">The items to change</param>
    /// <param name="updator">Takes the item and returns an enumerable of PropertyNames that were changed</param>
    public void UpdateMany(IEnumerable<T> items, Func<T, IEnumerable<string>> updator)
    {
        // A set, so a property changed on several items is reported once, e.g. "Text" from three
        // items gives one entry.
        var allChangedProperties = new HashSet<string>();
        foreach (var child in items)
        {
            foreach (var property in updator(child))
            {
                allChangedProperties.Add(property);
            }
        }
        if (allChangedProperties.Any())
        {
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Update,
                ChangedProperties = allChangedProperties,
                ChangedItems = items
            });
        }
    }

    /// <summary>
    /// Moves an item to another groupnode it it this groupnode contains it
    /// </summary>
    public void Move(T item, GroupNode<T> other)
    {
        if (item != null && Values.Contains(item))
        {
            // Removed from Values before other.Add, so this node no longer holds the item when the
            // other node raises its Create event.
            Values.Remove(item);
            // other.Add also reparents, but the explicit removal keeps this node's Children
            // consistent if the item's parent was not this node.
            RemoveFromChildren(item);
            other.Add(item);
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Remove,
                ChangedItems = new[] { item }
            });
        }
    }

    /// <summary>
    /// Calls the RemoveCondition on each element and then remover on those that fail
    /// Should not be used to affect multiple properties of the same item
    /// Should be used for multiple items undergoing the same transformation
    /// </summary>
    /// <param name="removeCondition">Should return true when the item should be removed</param>
    public void RemoveWhere(Func<T, bool> removeCondition)
    {
        List<T> removedValues = new List<T>();
        // Iterates over a copy because Values is shrunk inside the loop.
        foreach (var item in Values.ToList())
        {
            if (removeCondition(item))
            {
                if (item.Parent != null)
                {
                    item.RemoveFromSerialization(); //Remove from XML
                }
                Values.Remove(item);
                removedValues.Add(item);
            }
        }
        if (removedValues.Any())
        {
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Remove,
                ChangedItems = removedValues
            });
        }
    }

    /// <summary>
    /// Removes the element at an index from the list
    /// Fires the ItemsChanged event
    /// </summary>
    public void RemoveAt(int index)
    {
        // Only the upper bound is checked; a negative index reaches the list and throws.
        if (Values.Count > index)
        {
            if (Values[index].Parent != null)
            {
                Values[index].RemoveFromSerialization(); // Remove from xml
            }
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Remove,
                ChangedItems = new[] { Values[index] }
            });
            Values.RemoveAt(index);
        }
    }

    /// <summary>
    /// Clears all items and removes them from serialization if they should be removable
    /// Fires the ItemsChanged event
    /// </summary>
    public void Clear()
    {
        // Snapshot taken before removal, so the single Remove event lists every item that was in
        // the node.
        var removedValues = Values.ToList();
        foreach (var item in Values.ToList())
        {
            // Children that skip serialization keep their parent link; only serialized ones are
            // detached from the XML tree.
            if (item.Parent != null && !item.ShouldSkipSerialization())
            {
                item.RemoveFromSerialization(); // Remove from xml
            }
            Values.Remove(item);
        }
        if (removedValues.Any())
        {
            ItemsChanged?.Invoke(this, new GroupNodeItemsChangedEventArgs<T>()
            {
                Change = ItemChange.Remove,
                ChangedItems = removedValues
            });
        }
    }

    /// <summary>
    /// Indexer for accessing the underlying list. Not settable since changing positions of items may cause problems
    /// </summary>
    public T this[int key]
    {
        get => Values[key];
    }

    public IEnumerator<T> GetEnumerator() => Values.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => Values.GetEnumerator();

    /// <summary>
    /// True if the list does not contain any children that should be serialized
    /// </summary>
    public override bool ShouldSkipSerialization()
    {
        // True for an empty node too, so an empty group writes no element at all.
        return !Values.Any(child => !child.ShouldSkipSerialization());
    }
}
