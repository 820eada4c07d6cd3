/*
 * Attribute that only carries an unsigned ContinueTimeOut value.
 */
using System;

namespace BaseLibrary.CDataContext.CAttribute
{
    public class CTableAttribute : Attribute
    {
        public uint ContinueTimeOut { get; set; }
    }
}
