/*
 * Internal CEntity subclass carrying a single integer Position property.
 */
namespace BaseLibrary.CDataContext.CSYSSQL
{
    class CSYS_BackFile_Headeronly:CEntity
    {
        public int Position { get; set; }
    }
}
