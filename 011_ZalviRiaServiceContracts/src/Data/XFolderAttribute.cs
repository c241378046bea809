/*
 * Holds a folder's attributes as an int and its creation time.
 */
using System;

namespace ZalviRia.ServiceContracts.Data
{
    public class XFolderAttribute
    {        
        public int Attributes { get; set; }
        public DateTime CreationTime { get; set; }
    }    
}
