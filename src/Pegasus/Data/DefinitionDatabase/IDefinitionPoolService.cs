using System;
using System.Collections;
using System.Collections.Generic;
using Ixsarix.Pegasus.IO.VirtualFileSystem;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase
{
    /// <summary>
    /// The definition tables of the program that uses this library, reached through IoC.
    /// </summary>
    public interface IDefinitionPoolService
    {
        IEnumerable<T> GetEntries<T>(IVirtualFileSystem virtualFileSystem);
        IEnumerable GetEntries(Type type, IVirtualFileSystem virtualFileSystem);
    }
}
