// STUB placeholder: replaced by the real implementation.
using System;
using System.Collections.Generic;
namespace Stokes
{
    public class AboutWindowVM { }
    public class RegWindowVM { public string NewSerial { get; set; } public void onChangeReg(object p) { throw new NotImplementedException(); } }
    public class SettingsWindowVM { public void Save() { throw new NotImplementedException(); } }
    public class MassEditWindowVM { public void Save() { throw new NotImplementedException(); } }
    public class MinDiamsWindowVM
    {
        public void Run() { throw new NotImplementedException(); }
        public void Save() { throw new NotImplementedException(); }
        public Dictionary<string, List<double>> DiamsDictionary { get; }
        public string Diameters { get; set; }
    }
}
