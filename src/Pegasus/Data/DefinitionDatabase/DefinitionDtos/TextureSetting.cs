namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    /// <summary>
    /// Identifiers may repeat; the tests expect the active ITEM entry to be used.
    /// </summary>
    public class TextureSetting
    {
        public int Identifier { get; set; }
        public bool IsActive { get; set; }
        public string File0 { get; set; }
        public string Section { get; set; }
    }
}
