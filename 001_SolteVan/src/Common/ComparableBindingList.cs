/*
 * Binding list that can be compared by content. Two lists are equal when they have the same count
 * and each pair of items at the same index is equal by the item type's own Equals, so two empty
 * lists are equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SolteVan.Common
{
    public class ComparableBindingList<ListItemType> : BindingList<ListItemType>, IEquatable<ComparableBindingList<ListItemType>>
        where ListItemType : IEquatable<ListItemType>
    {
        public ComparableBindingList()
            : base()
        {

        }

        public ComparableBindingList(IList<ListItemType> list) : base(list)
        {
            
        }
             
        
        public bool Equals(ComparableBindingList<ListItemType> other)
        {
            if (other == null)
                return false;
            // Any exception thrown while comparing, such as one from a null item at this[i], makes
            // the lists unequal instead of propagating.
            try
            {

                bool output = this.Count == other.Count;
                if (!output)
                    return output;
                for (int i = 0; i < this.Count; i++)
                {
                    output = this[i].Equals(other[i]);
                    if (!output) return output;
                }
                return output;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
