// STUB placeholder: replaced by the real implementation.
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace Stokes
{
    [Serializable]
    public class Save
    {
        public List<Dictionary<string, string>> Nodes = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Pipes = new List<Dictionary<string, string>>();
        public double Viscosity, Density;
        public int Eq_Lambda, Eq_Air, Width, Height;
        public double ScaleX, ScaleY;
        public byte[] BgImage;
        public bool BgVisible;
    }
    [Serializable]
    public class CopyObjs
    {
        public Guid guid;
        public List<Dictionary<string, string>> Nodes = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Pipes = new List<Dictionary<string, string>>();
    }
    public class Saves : INotifyPropertyChanged
    {
        public Saves(Scheme scheme) { }
        public void New() { throw new NotImplementedException(); }
        public void Open(string fileName, bool sync = false) { throw new NotImplementedException(); }
        public void Save(string fileName) { throw new NotImplementedException(); }
        public void AddUndo() { throw new NotImplementedException(); }
        public void Undo() { throw new NotImplementedException(); }
        public void Redo() { throw new NotImplementedException(); }
        public bool CanUndo { get { throw new NotImplementedException(); } }
        public bool CanRedo { get { throw new NotImplementedException(); } }
        public int CurrentUndo { get { throw new NotImplementedException(); } }
        public int SavedUndo { get { throw new NotImplementedException(); } }
        public UndoScheme CurrentUndoScheme { get { throw new NotImplementedException(); } }
        public string OpenedFile { get { throw new NotImplementedException(); } }
        public string WindowTitle { get { throw new NotImplementedException(); } }
        public CopyObjs GetCopy() { throw new NotImplementedException(); }
        public event PropertyChangedEventHandler PropertyChanged;
    }
    public static class DB
    {
        public static Dictionary<string, Dictionary<string, double>> GetDictionary(string fileName) { throw new NotImplementedException(); }
    }
    public static class Http
    {
        public static string Post(string url, string parameters) { throw new NotImplementedException(); }
    }
    public static class Reg
    {
        public static bool IsRegistered() { throw new NotImplementedException(); }
        public static string GetCurrentComp(bool full) { throw new NotImplementedException(); }
        public static bool Register(string serial) { throw new NotImplementedException(); }
        public static void Unregister() { throw new NotImplementedException(); }
    }
}
