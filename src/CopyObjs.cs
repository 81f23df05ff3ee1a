using System;
using System.Collections.Generic;

namespace Stokes
{
    /// <summary>
    /// Objects put on the clipboard. A pipe's Node1 and Node2 are positions in Nodes. The guid
    /// tells Scheme.AddFromCopy whether the same copy is pasted again.
    /// </summary>
    [Serializable]
    public class CopyObjs
    {
        public Guid guid;
        public List<Dictionary<string, string>> Nodes = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Pipes = new List<Dictionary<string, string>>();
    }
}
