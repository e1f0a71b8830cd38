/*
 * Groups the DataItems of one entity section in insertion order and takes its class name from
 * items keyed "classname".
 */
using System;
using System.Collections.Generic;

namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.Entities
{
    public class Section
    {
        #region Properties

        public List<DataItem> Items { get; set; }
        public String ClassName { get;  set; }
        #endregion Properties

        #region Constructors

        public Section()
        {
            Items = new List<DataItem>();
            ClassName = "";
        }
        #endregion Constructors

        #region Methods

        public void Add(DataItem item)
        {
            Items.Add(item);
            // Case-sensitive match; if several items carry that key, the last one added wins.
            if (item.Key == "classname")
            {
                ClassName = item.Value;
            }
        }
        #endregion Methods
    }
}
