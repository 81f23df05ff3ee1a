using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Media.Imaging;

namespace Stokes
{
    /// <summary>
    /// Opens and saves .stks files and keeps the undo history as snapshots of the scheme
    /// (UndoScheme). The scheme counts as unsaved while the current position in the history
    /// differs from the one last opened or saved.
    /// </summary>
    public class Saves : INotifyPropertyChanged
    {
        protected Scheme _scheme;
        protected List<UndoScheme> _undos = new List<UndoScheme>();
        protected int _currentUndo = -1;
        protected int _savedUndo = -1;
        protected string _openedFile = "";

        /// <summary>
        /// Takes no snapshot: it runs before MainWindow.context is set, and New or Open makes the
        /// first one.
        /// </summary>
        public Saves(Scheme scheme)
        {
            _scheme = scheme;
        }

        public bool CanUndo { get { return _currentUndo > 0; } }
        public bool CanRedo { get { return _currentUndo < _undos.Count - 1; } }
        public int CurrentUndo { get { return _currentUndo; } }
        public int SavedUndo { get { return _savedUndo; } }
        public UndoScheme CurrentUndoScheme { get { return _currentUndo >= 0 ? _undos[_currentUndo] : null; } }
        /// <summary>The file opened or last saved, "" for a new scheme.</summary>
        public string OpenedFile { get { return _openedFile; } }

        /// <summary>The file name or the new-scheme text, with "*" while changes are unsaved.</summary>
        public string WindowTitle
        {
            get
            {
                string title = _openedFile != "" ? Path.GetFileName(_openedFile) : App.Trans.Get("new_scheme");
                return _savedUndo != _currentUndo ? title + "*" : title;
            }
        }

        /// <summary>Starts a new scheme with a new history, counted as saved.</summary>
        public void New()
        {
            _scheme.New();
            _undos.Clear();
            _currentUndo = -1;
            AddUndo();
            CurrentUndoScheme.Recalc();
            _savedUndo = _currentUndo;
            _openedFile = "";
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Loads a file into the scheme and starts a new history with it. With sync the snapshot
        /// is calculated before returning. A file that can't be read is reported, and the scheme
        /// goes back to the current snapshot, or to a new scheme when there is none yet.
        /// </summary>
        public void Open(string fileName, bool sync = false)
        {
            try
            {
                Save s;
                using (FileStream stream = File.OpenRead(fileName))
                {
                    s = (Save)new BinaryFormatter().Deserialize(stream);
                }
                _scheme.LoadFromSave(UndoScheme.FromSave(s, _scheme));
            }
            catch (Exception e)
            {
                MainWindow.context.ErrorMessage(fileName + "\n" + e.Message);
                if (CurrentUndoScheme != null) { _scheme.LoadFromSave(CurrentUndoScheme); } else { New(); }
                return;
            }
            _undos.Clear();
            _currentUndo = -1;
            AddUndo();
            if (sync) { CurrentUndoScheme._recalc(); } else { CurrentUndoScheme.Recalc(); }
            _savedUndo = _currentUndo;
            _openedFile = fileName;
            RaiseAllPropertiesChanged();
        }

        /// <summary>Writes the current snapshot to the file, which becomes the opened file.</summary>
        public void Save(string fileName)
        {
            UndoScheme u = CurrentUndoScheme;
            Save s = new Save();
            s.Nodes = u.Nodes;
            s.Pipes = u.Pipes;
            s.Viscosity = u.Viscosity;
            s.Density = u.Density;
            s.Eq_Lambda = u.Eq_Lambda;
            s.Eq_Air = u.Eq_Air;
            s.Width = u.Width;
            s.Height = u.Height;
            s.ScaleX = u.ScaleX;
            s.ScaleY = u.ScaleY;
            s.BgVisible = u.BgVisible;
            if (u.BgImage != null)
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(u.BgImage));
                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    s.BgImage = ms.ToArray();
                }
            }
            try
            {
                using (FileStream stream = File.Create(fileName))
                {
                    new BinaryFormatter().Serialize(stream, s);
                }
            }
            catch (Exception e)
            {
                MainWindow.context.ErrorMessage(fileName + "\n" + e.Message);
                return;
            }
            _savedUndo = _currentUndo;
            _openedFile = fileName;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Adds a snapshot of the scheme after the current position; the steps undone before it
        /// can no longer be redone. It does not calculate the snapshot.
        /// </summary>
        public void AddUndo()
        {
            _undos.RemoveRange(_currentUndo + 1, _undos.Count - _currentUndo - 1);
            // A saved position among the dropped steps can't be reached again.
            if (_savedUndo > _currentUndo) { _savedUndo = -1; }
            _undos.Add(UndoScheme.FromScheme(_scheme));
            _currentUndo = _undos.Count - 1;
            RaiseAllPropertiesChanged();
        }

        public void Undo()
        {
            if (!CanUndo) { return; }
            // The position moves first, so only the snapshot now current writes its results
            // into the scheme.
            _currentUndo--;
            _scheme.LoadFromSave(CurrentUndoScheme);
            if (!CurrentUndoScheme.Calculated) { CurrentUndoScheme.Recalc(); }
            RaiseAllPropertiesChanged();
        }

        public void Redo()
        {
            if (!CanRedo) { return; }
            _currentUndo++;
            _scheme.LoadFromSave(CurrentUndoScheme);
            if (!CurrentUndoScheme.Calculated) { CurrentUndoScheme.Recalc(); }
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// The selection with a new guid. A pipe goes in when both its ends are selected, its
        /// Node1 and Node2 turned into positions in the copied nodes.
        /// </summary>
        public CopyObjs GetCopy()
        {
            UndoScheme u = UndoScheme.FromScheme(_scheme);
            CopyObjs c = new CopyObjs();
            c.guid = Guid.NewGuid();
            // Position in the scheme of each copied node -> position in c.Nodes.
            Dictionary<int, int> copied = new Dictionary<int, int>();
            for (int i = 0; i < _scheme.Nodes.Count; i++)
            {
                if (!_scheme.Nodes[i].Selected) { continue; }
                copied.Add(i, c.Nodes.Count);
                c.Nodes.Add(u.Nodes[i]);
            }
            for (int i = 0; i < _scheme.Pipes.Count; i++)
            {
                int n1 = int.Parse(u.Pipes[i]["Node1"]);
                int n2 = int.Parse(u.Pipes[i]["Node2"]);
                if (!copied.ContainsKey(n1) || !copied.ContainsKey(n2)) { continue; }
                u.Pipes[i]["Node1"] = copied[n1].ToString();
                u.Pipes[i]["Node2"] = copied[n2].ToString();
                c.Pipes.Add(u.Pipes[i]);
            }
            return c;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
        }
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged("", true);
        }
    }
}
