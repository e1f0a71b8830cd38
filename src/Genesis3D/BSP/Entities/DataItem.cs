/*
 * Holds one key/value string pair together with the number of the entity section it came from;
 * ToString renders all three in one line.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.Entities
{
    public class DataItem
    {
        #region Properties

        public int Section { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// The parameters shadow the property names, so this. is needed to assign the properties
        /// rather than the parameters.
        /// </summary>
        public DataItem(int Section, string Key, string Value)
        {
            this.Section = Section;
            this.Key = Key;
            this.Value = Value;
        }
        #endregion Constructors

        #region Methods

        public override string ToString()
        {
            return "Section: " + Section + " Key: " + Key + " Value: " + Value;
        }
        #endregion Methods
    }
}
