/*
 * Event data for a group node change: the kind of change, the items affected and the names of the
 * changed properties. T must be Serializable.
 */
using System;
using System.Collections.Generic;

namespace QualeZo.Models.Serialization
{
	public class GroupNodeItemsChangedEventArgs<T> where T : Serializable
	{
		public ItemChange Change { get; set; }
		public IEnumerable<T> ChangedItems { get; set; }
		public IEnumerable<string> ChangedProperties { get; set; }
	}
}
