/*
 * Internal CEntity subclass with two string properties, LogicalName and FileGroupName.
 */
namespace BaseLibrary.CDataContext.CSYSSQL
{
    class CSYS_BackFile_FILELISTONLY: CEntity
    {
        public string LogicalName
        {
            get; set;
        }
        public string FileGroupName
        {
            get;set;
        }
    }
}
