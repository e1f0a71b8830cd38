/*
 * Collects entity key/value pairs by section number while EntityReader parses them. Add keeps
 * three views in step: a running count per section, the distinct values seen for the "%typename%"
 * key, and a Section per number that also tracks its class name. FilterItems and GetAllItems
 * flatten the sections back into one list.
 */
using System.Collections.Generic;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.Entities
{
    public class EntityDataHolder
    {
        #region Properties

        public Dictionary<int, Section> Items { get; set; }
        public Dictionary<int, int> Counts { get; set; }
        public List<string> Classes { get; set; }
        #endregion Properties

        #region Constructors

        public EntityDataHolder()
        {
            Items = new Dictionary<int, Section>();
            Counts = new Dictionary<int, int>();
            Classes = new List<string>();
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates the count and the Section on the first use of a number, so sections need not
        /// arrive in order; duplicate keys within a section are kept as separate items.
        /// </summary>
        public void Add(int Section, string Key, string Value)
        {
            if (Counts.ContainsKey(Section))
            {
                Counts[Section] = Counts[Section] + 1;
            }
            else
            {
                Counts.Add(Section, 1);
            }
            // Classes keeps first-seen order with no duplicates. It reads "%typename%", while
            // Section.ClassName and FilterItems use "classname".
            if (Key == "%typename%" && !Classes.Contains(Value))
            {
                Classes.Add(Value);
            }
            if (!Items.ContainsKey(Section))
            {
                Items.Add(Section, new Section());
            }
            Items[Section].Add(new DataItem(Section, Key, Value));
        }

        public List<DataItem> FilterItems(string filter)
        {
            var result = new List<DataItem>();
            foreach (var k in Items.Keys)
            {
                // Exact, case-sensitive match; a section with no classname item has "" and matches
                // only an empty filter.
                if (Items[k].ClassName == filter)
                {
                    foreach (var item in Items[k].Items)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        public List<DataItem> GetAllItems()
        {
            var result = new List<DataItem>();
            foreach (var k in Items.Keys)
            {
                foreach (var item in Items[k].Items)
                {
                    result.Add(item);
                }
            }
            return result;
        }
        #endregion Methods
    }
}
