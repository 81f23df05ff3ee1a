/*
 * Drives the main window of a pipe-network scheme editor. It owns the Scheme being edited, a Saves
 * object built on that same Scheme that keeps the opened file and undo history, and the zoom, and
 * exposes them with change notification for binding. Menu, toolbar and mouse actions arrive as
 * SchemeICommand objects created in the constructor, each pairing an on… handler with a can…
 * check. Most editing handlers follow one order: change the Scheme, call Saves.AddUndo, then
 * Recalc Saves.CurrentUndoScheme. Additions are limited by an object count that CheckReg sets from
 * the registration state, and file dialogs remember the last folder in the application settings.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Complex;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;

namespace Stokes
{
    //Реализация класса основного окна программы, включая меню и панель инструментов
    public class MainWindowVM : INotifyPropertyChanged
    {
        //Режимы выбора, работа ЛКП на схеме
        protected enum selectMod
        {
            None,   //Просто выбрать
            Shift,  //Добавить выбранные объекты к ранее выбранным
            Ctrl    //Объекты в области выбора, выбранные ранее - снять выбор
        };

        /// <summary>
        /// The one Scheme instance for the window; the constructor also hands it to Saves, so both
        /// work on the same object.
        /// </summary>
        protected Scheme _scheme;
        public Scheme Scheme
        {
            get
            {
                return _scheme;
            }
        }

        /// <summary>
        /// Zoom factor that onScroll and onCenter multiply scheme coordinates by to get scroll
        /// offsets in screen pixels.
        /// </summary>
        protected Zoom _zoom;
        public Zoom Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = value;
                RaisePropertyChanged();
            }
        }

        protected Saves _saves;
        public Saves Saves
        {
            get
            {
                return _saves;
            }
        }

        /// <summary>
        /// Read from MainWindow.Self on every access, so it can be null before the window is built;
        /// onScroll and onCenter check for that.
        /// </summary>
        public System.Windows.Controls.ScrollViewer  Scroll
        {
            get { return MainWindow.Self.ScrollViewer; }
        }

        /// <summary>
        /// Object under the last context click; onDel, canAddPipes and onProperties use it as their
        /// default target.
        /// </summary>
        protected Obj _clickedObj;
        public Obj ClickedObj
        {
            get { return _clickedObj; }
            set
            {
                _clickedObj = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Which node-type tool is active: null means none, 0 to 5 is the type code handed to
        /// Scheme.AddNode. The seven IsActive properties are radio-button views of this one field,
        /// so at most one of them is true at a time.
        /// </summary>
        protected byte? _nodeTypeButton;
        public bool IsActiveNull
        {
            get
            {
                return _nodeTypeButton == null;
            }
            // The assigned value is ignored, so any set, true or false, makes this the active
            // choice. All seven flags are re-raised because changing the field can flip each of
            // them, and AddNodeCommand is refreshed because canAddNode reads the same field.
            set
            {
                _nodeTypeButton = null;
                RaisePropertyChanged("IsActiveNull");
                RaisePropertyChanged("IsActive0");
                RaisePropertyChanged("IsActive1");
                RaisePropertyChanged("IsActive2");
                RaisePropertyChanged("IsActive3");
                RaisePropertyChanged("IsActive4");
                RaisePropertyChanged("IsActive5");
                AddNodeCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Same pattern as IsActiveNull for node type 0; IsActive1 to IsActive5 repeat it for types
        /// 1 to 5.
        /// </summary>
        public bool IsActive0
        {
            get
            {
                return _nodeTypeButton == 0;
            }
            set
            {
                _nodeTypeButton = 0;
                RaisePropertyChanged("IsActiveNull");
                RaisePropertyChanged("IsActive0");
                RaisePropertyChanged("IsActive1");
                RaisePropertyChanged("IsActive2");
                RaisePropertyChanged("IsActive3");
                RaisePropertyChanged("IsActive4");
                RaisePropertyChanged("IsActive5");
                AddNodeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsActive1
        {
            get
            {
                return _nodeTypeButton == 1;
            }
            set
            {
                _nodeTypeButton = 1;
                RaisePropertyChanged("IsActiveNull");
                RaisePropertyChanged("IsActive0");
                RaisePropertyChanged("IsActive1");
                RaisePropertyChanged("IsActive2");
                RaisePropertyChanged("IsActive3");
                RaisePropertyChanged("IsActive4");
                RaisePropertyChanged("IsActive5");
                AddNodeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsActive2
        {
            get
            {
                return _nodeTypeButton == 2;
            }
            set
            {
                _nodeTypeButton = 2;
                RaisePropertyChanged("IsActiveNull");
                RaisePropertyChanged("IsActive0");
                RaisePropertyChanged("IsActive1");
                RaisePropertyChanged("IsActive2");
                RaisePropertyChanged("IsActive3");
                RaisePropertyChanged("IsActive4");
                RaisePropertyChanged("IsActive5");
                AddNodeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsActive3
        {
            get
            {
                return _nodeTypeButton == 3;
            }
            set
            {
                _nodeTypeButton = 3;
                RaisePropertyChanged("IsActiveNull");
                RaisePropertyChanged("IsActive0");
                RaisePropertyChanged("IsActive1");
                RaisePropertyChanged("IsActive2");
                RaisePropertyChanged("IsActive3");
                RaisePropertyChanged("IsActive4");
                RaisePropertyChanged("IsActive5");
                AddNodeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsActive4
        {
            get
            {
                return _nodeTypeButton == 4;
            }
            set
            {
                _nodeTypeButton = 4;
                RaisePropertyChanged("IsActiveNull");
                RaisePropertyChanged("IsActive0");
                RaisePropertyChanged("IsActive1");
                RaisePropertyChanged("IsActive2");
                RaisePropertyChanged("IsActive3");
                RaisePropertyChanged("IsActive4");
                RaisePropertyChanged("IsActive5");
                AddNodeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsActive5
        {
            get
            {
                return _nodeTypeButton == 5;
            }
            set
            {
                _nodeTypeButton = 5;
                RaisePropertyChanged("IsActiveNull");
                RaisePropertyChanged("IsActive0");
                RaisePropertyChanged("IsActive1");
                RaisePropertyChanged("IsActive2");
                RaisePropertyChanged("IsActive3");
                RaisePropertyChanged("IsActive4");
                RaisePropertyChanged("IsActive5");
                AddNodeCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Status text shown to the user; CheckReg fills it with the license result and clears it
        /// again after a pause.
        /// </summary>
        protected string _info = "";

        public string Info
        {
            get { return _info; }
            set
            {
                _info = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Text announcing a newer version, filled only by CheckUpdates when one is found.
        /// </summary>
        protected string _lastVer = "";

        public string LastVer
        {
            get { return _lastVer; }
            set
            {
                _lastVer = value;
                RaisePropertyChanged();
            }
        }

        protected string _lastChanges = "";

        public string LastChanges
        {
            get { return _lastChanges; }
            set
            {
                _lastChanges = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts at the free-copy limit of 25 until CheckReg replaces it with the value from
        /// RegLimit. Edits compare it with Nodes.Count + Pipes.Count.
        /// </summary>
        protected int _maxObjs = 25;
        public int MaxObjs
        {
            get { return _maxObjs; }
            set
            {
                _maxObjs = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Passes App.Trans through so bindings can reach the translation table; onChangeLang
        /// switches its language.
        /// </summary>
        public Trans Trans
        {
            get { return App.Trans; }
        }

        public MainWindowVM(MainWindow MainWindow)
        {
            // Scheme is created first because the Saves constructor takes it.
            _scheme = new Scheme();
            _saves = new Saves(_scheme);

            //Действия по кнопкам меню и панели инструментов
            OpenCommand = new SchemeICommand(onOpen, canOpen);
            SaveCommand = new SchemeICommand(onSave, canSave);
            SaveAsCommand = new SchemeICommand(onSaveAs, canSaveAs);
            Export2PngCommand = new SchemeICommand(onExport2Png, canExport2Png);
            AddNodeCommand = new SchemeICommand(onAddNode, canAddNode);
            AddPipesCommand = new SchemeICommand(onAddPipes, canAddPipes);
            DelCommand = new SchemeICommand(onDel, canDel);
            SelectCommand = new SchemeICommand(onSelect, canSelect);
            SelectShiftCommand = new SchemeICommand(onSelectShift, canSelectShift);
            SelectCtrlCommand = new SchemeICommand(onSelectCtrl, canSelectCtrl);
            SaveSelectCommand = new SchemeICommand(onSaveSelect, canSaveSelect);
            MoveCommand = new SchemeICommand(onMove, canMove);
            SaveMoveCommand = new SchemeICommand(onSaveMove, canSaveMove);
            ScrollCommand = new SchemeICommand(onScroll, canScroll);
            CenterCommand = new SchemeICommand(onCenter, canCenter);
            PropertiesCommand = new SchemeICommand(onProperties, canProperties);
            BgSetCommand = new SchemeICommand(onBgSet, canBgSet);
            BgDelCommand = new SchemeICommand(onBgDel, canBgDel);
            BgToggleCommand = new SchemeICommand(onBgToggle, canBgToggle);
            ResizeCommand = new SchemeICommand(onResize, canResize);
            GotoCommand = new SchemeICommand(onGoto, canGoto);
            UndoCommand = new SchemeICommand(onUndo, canUndo);
            RedoCommand = new SchemeICommand(onRedo, canRedo);
            DebugCommand = new SchemeICommand(onDebug, canDebug);
            ChangeLangCommand = new SchemeICommand(onChangeLang, canChangeLang);
            LabelsToggleCommand = new SchemeICommand(onLabelsToggle, canLabelsToggle);
        }

        //Вызывается при изменении объектов на схеме, пересчет, добавление снимка схемы в буфер истории
        public void SchemeChanged()
        {
            // Precalc runs on the live scheme before AddUndo takes its snapshot, and the full
            // Recalc then runs on Saves.CurrentUndoScheme as it stands after AddUndo.
            Scheme.Precalc();
            Saves.AddUndo();
            Saves.CurrentUndoScheme.Recalc();
        }

        //Вызывается при закрытии окна программы, возвращает можно ли закрывать окно
        public bool Close()
        {
            // Unsaved changes are detected by comparing the undo position recorded at the last
            // save with the current one. The return value tells the window whether it may close:
            // Yes saves and allows closing only if the positions then match, No closes without
            // saving, and Cancel keeps the window open.
            if (_saves.SavedUndo != Saves.CurrentUndo)
            {
                DialogResult result = saveDialog();
                if (result == DialogResult.Yes)
                {
                    // A cancelled Save As leaves the changes unsaved, and the window open.
                    onSave(null);
                    return _saves.SavedUndo == Saves.CurrentUndo;
                }
                else if (result == DialogResult.No)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        //Вопрос о сохранении файла
        public DialogResult saveDialog()
        {
            // Every text here is looked up by key in the translation table with an English
            // fallback. With a file open, the __file__ placeholder is replaced by OpenedFile, so
            // "Save changes in __file__?" names the current project.
            string text = App.Trans.Translates.ContainsKey("msg_save") ? App.Trans.Translates["msg_save"] : "Save changes?";
            if(_saves.OpenedFile != "")
            {
                text = App.Trans.Translates.ContainsKey("msg_savein") ? App.Trans.Translates["msg_savein"] : "Save changes in __file__?";
                text = text.Replace("__file__", _saves.OpenedFile);
            }
            string caption = App.Trans.Translates.ContainsKey("stokes") ? App.Trans.Translates["stokes"] : "Stokes";
            MessageBoxButtons buttons = MessageBoxButtons.YesNoCancel;
            MessageBoxIcon icon = MessageBoxIcon.Exclamation;
            return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
        }

        //Выводит сообщение о достижении лимита при бесплатном использовании программы
        public DialogResult LicenseError()
        {
            // __current__ becomes the scheme's ObjsCount and __max__ the current limit, so a free
            // copy at 25 objects reports 25 against a maximum of 25.
            string text = (App.Trans.Translates.ContainsKey("msg_limit_exceeded") ? App.Trans.Translates["msg_limit_exceeded"] : "Limit for objects count was exceeded.").Replace("__current__", Scheme.ObjsCount.ToString()).Replace("__max__", _maxObjs.ToString());
            string caption = App.Trans.Translates.ContainsKey("msg_license_limitation") ? App.Trans.Translates["msg_license_limitation"] : "License limitation";
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.Exclamation;
            return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
        }

        //Вывод сообщения об ошибке
        public DialogResult ErrorMessage(string message, string caption = "")
        {
            // An empty caption is replaced by the translated error title; the message itself is
            // shown as given.
            if (caption == "")
            {
                caption = App.Trans.Translates.ContainsKey("msg_error") ? App.Trans.Translates["msg_error"] : "Error!";
            }
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.Error;
            return System.Windows.Forms.MessageBox.Show(message, caption, buttons, icon);
        }

        //Кнопка нового файла
        public void New()
        {
            // Resets through Saves without asking about unsaved changes; onNew is the variant that
            // asks.
            _saves.New();
        }

        //Кнопка открыть файл
        public void Open(string fileName)
        {
            // Opens without asking about unsaved changes, then stores the file's folder as
            // lastOpenedDir so the next open, save or export dialog starts there.
            _saves.Open(fileName);

            System.IO.FileInfo f = new System.IO.FileInfo(fileName);
            Properties.Settings.Default.lastOpenedDir = f.DirectoryName;
            Properties.Settings.Default.Save();
        }

        //Вызывается при загрузке программы, проверяет наличие более новой версии
        public void CheckUpdates()
        {
            // Only a positive result from Updates.CheckLastVer shows anything. The property
            // updates are posted to the main window's dispatcher at Background priority, so they
            // run on the UI thread whichever thread calls this method.
            if (Updates.CheckLastVer() > 0)
            {
                MainWindow.Self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                {
                    string text = App.Trans.Translates.ContainsKey("msg_version_available") ? App.Trans.Translates["msg_version_available"] : "Version __ver__ is available";
                    text = text.Replace("__ver__", Updates.LastVer);
                    LastVer = text;
                    LastChanges = Updates.LastChanges;
                }));
            }
        }

        //Вызывается при загрузке программы, проверяет регистрацию программы
        public void CheckReg()
        {
            // Three updates are posted in order: a "checking" message, then the limit and text
            // from RegLimit, then an empty Info that clears the message after the pause.
            MainWindow.Self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                Info = App.Trans.Translates.ContainsKey("msg_checking_license") ? App.Trans.Translates["msg_checking_license"] : "Сhecking license...";
            }));

            string Info2;
            int m = RegLimit(Reg.IsRegistered(), out Info2);

            MainWindow.Self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                MaxObjs = m;
                Info = Info2;
            }));
            // Blocks the calling thread for five seconds. Posted work runs only when the
            // dispatcher thread is free, so the license message stays on screen for this pause
            // only when CheckReg runs off the UI thread.
            Thread.Sleep(TimeSpan.FromSeconds(5));

            MainWindow.Self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                Info = "";
            }));
        }

        /// <summary>The object limit and the message for a registered or a free copy.</summary>
        public static int RegLimit(bool registered, out string Info2)
        {
            // A registered copy gets 100500 and a free one 25. The message is chosen by m > 25 and
            // its __max__ is filled in, so a free copy gets "Free version, max 25 objects on
            // scheme."
            int m = registered ? 100500 : 25;
            if(m > 25)
            {
                Info2 = App.Trans.Translates.ContainsKey("msg_reg_full") ? App.Trans.Translates["msg_reg_full"] : "Full version, no limitations on objects count.";
            }
            else
            {
                Info2 = App.Trans.Translates.ContainsKey("msg_reg_free") ? App.Trans.Translates["msg_reg_free"] : "Free version, max __max__ objects on scheme.";
            }
            Info2 = Info2.Replace("__max__", m.ToString());
            return m;
        }

        //Кнопка новый файл
        public SchemeICommand NewCommand { get; set; }

        /// <summary>
        /// Same unsaved-changes check as Close. Cancel aborts. Yes first calls onSave, and No
        /// discards the changes. Both Yes and No then reset the scheme.
        /// </summary>
        public void onNew(object parameters)
        {
            if (_saves.SavedUndo != Saves.CurrentUndo)
            {
                DialogResult result = saveDialog();
                if (result == DialogResult.Yes)
                {
                    onSave(null);
                }
                else if (result == DialogResult.Cancel)
                {
                    return;
                }
            }

            _saves.New();
        }

        public bool canNew()
        {
            return true;
        }

        //Кнопка открыть файл
        public SchemeICommand OpenCommand { get; set; }

        public void onOpen(object parameters)
        {
            string filter = App.Trans.Translates.ContainsKey("msg_stokes_projects") ? App.Trans.Translates["msg_stokes_projects"] : "Stokes projects";
            filter += " (*.stks)|*.stks";
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Properties.Settings.Default.lastOpenedDir;
            // Falls back to the desktop folder when no folder has been remembered in the settings
            // yet.
            if (openFileDialog.InitialDirectory == null)
                openFileDialog.InitialDirectory = "%userprofile%\\Desktop";
            // The filter has the form "description|pattern". FilterIndex is 1-based and picks its
            // only entry, so only .stks files are listed.
            openFileDialog.Filter = filter;
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _saves.Open(openFileDialog.FileName);

                System.IO.FileInfo f = new System.IO.FileInfo(openFileDialog.FileName);
                Properties.Settings.Default.lastOpenedDir = f.DirectoryName;
                Properties.Settings.Default.Save();
            }
        }

        public bool canOpen()
        {
            return true;
        }

        //Кнопка сохранить
        public SchemeICommand SaveCommand { get; set; }

        /// <summary>
        /// An empty OpenedFile means the scheme has no file yet, so the path is asked for through
        /// onSaveAs.
        /// </summary>
        public void onSave(object parameters)
        {
            if (_saves.OpenedFile != "")
            {
                _saves.Save(_saves.OpenedFile);
            }
            else
            {
                onSaveAs(null);
            }
        }

        public bool canSave()
        {
            return true;
        }

        //Кнопка сохранить как
        public SchemeICommand SaveAsCommand { get; set; }

        public void onSaveAs(object parameters)
        {
            string filter = App.Trans.Translates.ContainsKey("msg_stokes_projects") ? App.Trans.Translates["msg_stokes_projects"] : "Stokes projects";
            filter += " (*.stks)|*.stks";
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Properties.Settings.Default.lastOpenedDir;
            if (saveFileDialog.InitialDirectory == null)
                saveFileDialog.InitialDirectory = "%userprofile%\\Desktop";
            saveFileDialog.Filter = filter;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;

            // A cancelled dialog writes nothing and leaves lastOpenedDir unchanged.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _saves.Save(saveFileDialog.FileName);

                System.IO.FileInfo f = new System.IO.FileInfo(saveFileDialog.FileName);
                Properties.Settings.Default.lastOpenedDir = f.DirectoryName;
                Properties.Settings.Default.Save();
            }
        }

        public bool canSaveAs()
        {
            return true;
        }

        //Кнопка экспорт в png
        public SchemeICommand Export2PngCommand { get; set; }

        public void onExport2Png(object parameters)
        {
            // Clears the selection before the canvas is rendered below, so the export is made with
            // no object selected.
            Scheme.UnselectAll();

            string filter = App.Trans.Translates.ContainsKey("msg_png_images") ? App.Trans.Translates["msg_png_images"] : "PNG images";
            filter += " (*.png)|*.png";
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = App.Trans.Translates.ContainsKey("export_png") ? App.Trans.Translates["export_png"] : "Export to PNG";
            saveFileDialog.InitialDirectory = Properties.Settings.Default.lastOpenedDir;
            if (saveFileDialog.InitialDirectory == null)
                saveFileDialog.InitialDirectory = "%userprofile%\\Desktop";
            saveFileDialog.Filter = filter;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;

            // Suggests a name from the opened project, so "net.stks" becomes "net.png".
            if (Saves.OpenedFile != "")
            {
                System.IO.FileInfo f = new System.IO.FileInfo(Saves.OpenedFile);
                saveFileDialog.FileName = f.Name.Replace(".stks", "") + ".png";
            }

            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            System.IO.FileInfo f2 = new System.IO.FileInfo(saveFileDialog.FileName);
            Properties.Settings.Default.lastOpenedDir = f2.DirectoryName;
            Properties.Settings.Default.Save();

            // The background's visibility is saved and switched off so the canvas render below
            // leaves it out. The image is drawn separately, and the flag is restored before the
            // file is written.
            bool BgVisible = Scheme.BgVisible;
            Scheme.BgVisible = false;
            
            using Bitmap bmp = new Bitmap(Scheme.Width, Scheme.Height);
            using Graphics g = Graphics.FromImage(bmp);
            // The output starts as a white bitmap the size of the scheme, so areas that neither
            // the background nor the canvas covers come out white.
            g.Clear(System.Drawing.Color.White);
            
            if(BgVisible)
            {
                Bitmap bmp1;
                // BgImage is a WPF BitmapSource. It is encoded as BMP into memory and read back as
                // a System.Drawing.Bitmap so GDI+ can draw it.
                using (MemoryStream ms = new MemoryStream())
                {
                    BmpBitmapEncoder bbe = new BmpBitmapEncoder();
                    bbe.Frames.Add(BitmapFrame.Create(Scheme.BgImage));
                    bbe.Save(ms);
                    bmp1 = new Bitmap(ms);
                }

                // Centres the background in the scheme using integer division. For example, a
                // 1000×800 scheme with a 600×400 image gives left 200 and top 200. An image larger
                // than the scheme gets negative offsets and is cropped on both sides.
                int top = (Scheme.Height - Scheme.BgImage.PixelHeight) / 2;
                int left = (Scheme.Width - Scheme.BgImage.PixelWidth) / 2;
                Rectangle rectangle2 = new Rectangle(left, top, Scheme.BgImage.PixelWidth, Scheme.BgImage.PixelHeight);
                g.DrawImage(bmp1, rectangle2);
                bmp1.Dispose();
            }

            // Renders the canvas at 96 DPI, so one scheme unit becomes one pixel. Pbgra32 keeps
            // transparency, so the white base and the background show through empty parts of the
            // canvas.
            RenderTargetBitmap RenderTargetBmp = new RenderTargetBitmap(Scheme.Width, Scheme.Height, 96, 96, PixelFormats.Pbgra32);
            RenderTargetBmp.Render(MainWindow.Canv);
            Bitmap bmp2;
            using (MemoryStream ms = new MemoryStream())
            {
                // PNG is used for this round trip because it keeps the alpha channel of the
                // render.
                PngBitmapEncoder ImageE = new PngBitmapEncoder();
                ImageE.Frames.Add(BitmapFrame.Create(RenderTargetBmp));
                ImageE.Save(ms);
                bmp2 = new Bitmap(ms);
            }

            Rectangle rectangle = new Rectangle(0, 0, Scheme.Width, Scheme.Height);
            // The canvas is drawn last, on top of the background, at full scheme size.
            g.DrawImage(bmp2, rectangle);
            bmp2.Dispose();

            Scheme.BgVisible = BgVisible;
            bmp.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
        }

        public bool canExport2Png()
        {
            return true;
        }

        //Кнопка добавить узел
        public SchemeICommand AddNodeCommand { get; set; }

        /// <summary>
        /// The check uses &gt;= because one object is about to be added. With 25 objects and a
        /// limit of 25, the node is refused and LicenseError is shown.
        /// </summary>
        protected void onAddNode(object parameters)
        {
            if (_scheme.Nodes.Count + _scheme.Pipes.Count >= _maxObjs)
            {
                LicenseError();
                return;
            }
            
            // The command parameter must be the click position as a System.Drawing.Point.
            System.Drawing.Point p = ((System.Drawing.Point)parameters);
            // Type 255 is used when no tool is active. canAddNode normally keeps the command
            // disabled in that case.
            byte type = 255;
            if (_nodeTypeButton != null)
            {
                type = (byte)_nodeTypeButton;
            }
            Scheme.AddNode(p, type);

            // The flag is read from the snapshot that is current before AddUndo runs. A
            // recalculation happens only when that snapshot was not yet calculated.
            bool recalc = !Saves.CurrentUndoScheme.Calculated;
            Saves.AddUndo();
            if (recalc)
            {
                Saves.CurrentUndoScheme.Recalc();
            }
        }

        protected bool canAddNode()
        {
            // Enables adding only while a node type from 0 to 5 is chosen. null or any other value
            // disables it. The IsActive setters refresh this check.
            switch (_nodeTypeButton)
            {
                case 0:
                    return true;
                case 1:
                    return true;
                case 2:
                    return true;
                case 3:
                    return true;
                case 4:
                    return true;
                case 5:
                    return true;
                default:
                    return false;
            }
        }

        //Кнопка добавить трубопроводы
        public SchemeICommand AddPipesCommand { get; set; }

        protected void onAddPipes(object parameters)
        {
            // A Pipe parameter is ignored, and anything else is cast to Node, so the command must
            // receive a Node or a Pipe.
            if (parameters.GetType() == typeof(Pipe))
                return;
            if (_scheme.Nodes.Count + _scheme.Pipes.Count >= _maxObjs)
            {
                LicenseError();
                return;
            }

            Node node = (Node)parameters;
            // Unlike onAddNode, this always recalculates after the undo step.
            Scheme.AddPipes(node);
            Saves.AddUndo();
            Saves.CurrentUndoScheme.Recalc();
        }

        protected bool canAddPipes()
        {
            // Requires both a clicked object and at least one selected node.
            if (_clickedObj == null)
                return false;
            if (_scheme.SelectedNodes.Count <= 0)
                return false;
            return true;
        }

        //Кнопка удалить выбранные объекты
        public SchemeICommand DelCommand { get; set; }

        public void onDel(object parameters)
        {
            // ClickedObj may be null when only a selection exists, which canDel allows.
            // Scheme.DelObjs decides what is removed in that case.
            Scheme.DelObjs(ClickedObj);
            Saves.AddUndo();
            Saves.CurrentUndoScheme.Recalc();
        }

        public bool canDel()
        {
            return Scheme.SelectedObjs.Count > 0 || ClickedObj != null;
        }

        //Вызывается при ЛКП по схеме, обычный выбор
        public SchemeICommand SelectCommand { get; set; }

        protected void onSelect(object parameters)
        {
            select(parameters);
        }

        protected bool canSelect()
        {
            return true;
        }

        //Вызывается при ЛКП по схеме, выбор с зажатым шифтом
        public SchemeICommand SelectShiftCommand { get; set; }

        protected void onSelectShift(object parameters)
        {
            select(parameters, selectMod.Shift);
        }

        protected bool canSelectShift()
        {
            return true;
        }

        //Вызывается при ЛКП по схеме, выбор с зажатым контролом
        public SchemeICommand SelectCtrlCommand { get; set; }

        protected void onSelectCtrl(object parameters)
        {
            select(parameters, selectMod.Ctrl);
        }

        protected bool canSelectCtrl()
        {
            return true;
        }

        /// <summary>
        /// parameters is null for a click on empty space, an Obj for a click on an object, or a
        /// List of two corner points for a rubber-band rectangle. mod comes from the Shift or Ctrl
        /// handlers.
        /// </summary>
        protected void select(object parameters, selectMod mod = selectMod.None)
        {
            // A plain click on empty space clears the selection. With Shift or Ctrl held, an empty
            // click changes nothing.
            if(parameters == null && mod == selectMod.None)
            {
                Scheme.UnselectAll();
                return;
            }
            if (parameters == null)
                return;

            // IsSubclassOf matches only derived types, so the parameter must be a concrete node or
            // pipe class rather than Obj itself.
            if (parameters.GetType().IsSubclassOf(typeof(Obj)))
            {
                if (mod == selectMod.None)
                {
                    Scheme.UnselectAll();
                }
                Obj obj = (Obj)parameters;
                // No modifier or Shift selects the object. Ctrl toggles it against Selected0: an
                // object whose Selected0 is false is selected, and any other is unselected.
                if(mod == selectMod.None || mod == selectMod.Shift || (mod == selectMod.Ctrl && !obj.Selected0))
                {
                    Scheme.Select(obj);
                }
                else
                {
                    Scheme.Unselect(obj);
                }
                return;
            }
            if (parameters.GetType() == typeof(List<System.Drawing.Point>))
            {
                List<System.Drawing.Point> pp = (List<System.Drawing.Point>)parameters;
                // A list with any count other than two corners is ignored.
                if (pp.Count != 2)
                    return;

                // The rectangle is widened by one unit on each side. For example, corners (10,20)
                // and (4,30) give x from 3 to 11 and y from 19 to 31.
                int minx = Math.Min(pp[0].X, pp[1].X) - 1;
                int miny = Math.Min(pp[0].Y, pp[1].Y) - 1;
                int maxx = Math.Max(pp[0].X, pp[1].X) + 1;
                int maxy = Math.Max(pp[0].Y, pp[1].Y) + 1;

                Dictionary<Obj, bool> selected = new Dictionary<Obj, bool>();

                List<Obj> objs = new List<Obj>();
                foreach (var n in Scheme.Nodes)
                    objs.Add(n);
                foreach (var s in Scheme.Pipes)
                    objs.Add(s);

                foreach (var o in objs)
                {
                    int x = int.MaxValue;
                    int y = int.MaxValue;
                    // A pipe is tested by the midpoint of its ends, using integer division: start
                    // (0,0) and end (5,8) give (2,4). A node is tested by its X and Y.
                    if (o.GetType() == typeof(Pipe))
                    {
                        x = (((Pipe)o).Start.X + ((Pipe)o).End.X) / 2;
                        y = (((Pipe)o).Start.Y + ((Pipe)o).End.Y) / 2;
                    }
                    else
                    {
                        x = ((Node)o).X;
                        y = ((Node)o).Y;
                    }
                    var inside = x >= minx && x <= maxx && y >= miny && y <= maxy;

                    bool select;
                    // Inside the rectangle, no modifier or Shift selects, while Ctrl inverts
                    // Selected0. Outside, Shift and Ctrl keep objects whose Selected0 is true, and
                    // no modifier drops everything.
                    if (inside && (mod == selectMod.None || mod == selectMod.Shift || !o.Selected0) ||
                        !inside && o.Selected0 && (mod == selectMod.Shift || mod == selectMod.Ctrl))
                        select = true;
                    else
                        select = false;

                    // Only objects whose wanted state differs from their current Selected go into
                    // the dictionary. MassSelect then applies all changes in one call, and
                    // unchanged objects are left out.
                    if (select && !o.Selected)
                    {
                        selected.Add(o, true);
                    }
                    else if (!select && o.Selected)
                    {
                        selected.Add(o, false);
                    }
                }
                Scheme.MassSelect(selected);
                return;
            }
        }

        //Вызывается после выбора/снятия выбора на схеме 
        public SchemeICommand SaveSelectCommand { get; set; }

        protected void onSaveSelect(object parameters)
        {
            Scheme.SaveSelect();
        }

        protected bool canSaveSelect()
        {
            return true;
        }

        //Кнопка выбрать все
        public SchemeICommand SelectAllCommand { get; set; }

        protected void onSelectAll(object parameters)
        {
            Scheme.SelectAll();
        }

        protected bool canSelectAll()
        {
            // Enabled only when the scheme has at least one node.
            return Scheme.Nodes.Count > 0;
        }

        //при перетаскивании выбранных объектов
        public SchemeICommand MoveCommand { get; set; }

        protected void onMove(object parameters)
        {
            System.Drawing.Point p = (System.Drawing.Point)parameters;
            // The point is passed to Move on every selected node, and nothing is recorded in the
            // undo history here. onSaveMove later commits or rolls back the drag.
            foreach (Node n in Scheme.SelectedNodes)
            {
                n.Move(p.X, p.Y);
            }
        }

        protected bool canMove()
        {
            return true;
        }

        //после перетаскивания выбранных объектов
        public SchemeICommand SaveMoveCommand { get; set; }

        protected void onSaveMove(object parameters)
        {
            // The check uses > because a move adds nothing. Only a scheme already over the limit,
            // for example 26 objects against 25, has its move rolled back with CancelMove.
            if (_scheme.Nodes.Count + _scheme.Pipes.Count > _maxObjs)
            {
                foreach (Node n in Scheme.SelectedNodes)
                {
                    n.CancelMove();
                }
                LicenseError();
                return;
            }

            foreach (Node n in Scheme.SelectedNodes)
            {
                n.SaveMove();
            }

            // Rescale returns a count. A positive value forces a recalculation even if the
            // previous snapshot was already calculated.
            int rescaled = Scheme.Rescale(1);
            bool recalc = !Saves.CurrentUndoScheme.Calculated || (rescaled > 0);
            Saves.AddUndo();
            if (recalc)
            {
                Saves.CurrentUndoScheme.Recalc();
            }
        }

        protected bool canSaveMove()
        {
            return true;
        }
     
        //Кнопка прокрутить на (x,y)
        public SchemeICommand ScrollCommand { get; set; }

        protected void onScroll(object parameters)
        {
            if (Scroll == null)
            {
                return;
            }

            // The parameter is a shift in scheme units, scaled by zoom into pixels. For example,
            // zoom 2 and (10,-5) move the view 20 pixels right and 10 up.
            System.Windows.Point p = (System.Windows.Point)parameters;
            Scroll.ScrollToHorizontalOffset(Scroll.HorizontalOffset + (p.X * _zoom.zoom));
            Scroll.ScrollToVerticalOffset(Scroll.VerticalOffset + (p.Y * _zoom.zoom));
        }

        protected bool canScroll()
        {
            return true;
        }

        //Кнопка в центр (x,y)
        public SchemeICommand CenterCommand { get; set; }

        protected void onCenter(object parameters)
        {
            if (Scroll == null)
            {
                return;
            }

            System.Windows.Point p = (System.Windows.Point)parameters;
            // Puts the scheme point in the middle of the viewport, never scrolling below 0. For
            // example, zoom 1.5, X 400 and a 600-pixel viewport give 600 − 300 = 300.
            double x = this.Zoom.zoom * p.X - Scroll.ViewportWidth / 2;
            double y = this.Zoom.zoom * p.Y - Scroll.ViewportHeight / 2;
            Scroll.ScrollToHorizontalOffset(x > 0 ? x : 0);
            Scroll.ScrollToVerticalOffset(y > 0 ? y : 0);
        }

        protected bool canCenter()
        {
            return true;
        }

        //Кнопка показать окно свойств
        public SchemeICommand PropertiesCommand { get; set; }

        protected void onProperties(object parameters)
        {
            // Uses > like onSaveMove: opening properties adds nothing, so only a scheme already
            // over the limit is refused.
            if (_scheme.Nodes.Count + _scheme.Pipes.Count > _maxObjs)
            {
                LicenseError();
                return;
            }

            bool scheme = false;
            // The string "Scheme" as parameter forces the scheme properties dialog even when an
            // object is clicked.
            if (parameters != null && parameters.GetType().IsSubclassOf(typeof(Obj)) == false && (string)parameters == "Scheme")
                scheme = true;

            // The target is chosen in order: an Obj passed as parameter, then ClickedObj, then the
            // only selected object when exactly one is selected.
            Obj obj = ClickedObj;
            if (parameters != null && parameters.GetType().IsSubclassOf(typeof(Obj)))
                obj = parameters as Obj;
            if (obj == null && Scheme.SelectedObjs.Count == 1)
                obj = Scheme.SelectedObjs[0];

            // With no target, the scheme dialog opens. Otherwise the dialog is chosen by exact
            // type, so a type not listed here opens nothing.
            if (obj == null || scheme)
            {
                SchemeProperties p = new SchemeProperties(_scheme);
                p.ShowDialog();
            }
            else if (obj.GetType() == typeof(Consumer))
            {
                ConsumerProperties p = new ConsumerProperties((Consumer)obj);
                p.ShowDialog();
            }
            else if (obj.GetType() == typeof(Source))
            {
                SourceProperties p = new SourceProperties((Source)obj);
                p.ShowDialog();
            }
            else if (obj.GetType() == typeof(Splitter))
            {
                SplitterProperties p = new SplitterProperties((Splitter)obj);
                p.ShowDialog();
            }
            else if (obj.GetType() == typeof(Reductor))
            {
                ReductorProperties p = new ReductorProperties((Reductor)obj);
                p.ShowDialog();
            }
            else if (obj.GetType() == typeof(Pump))
            {
                PumpProperties p = new PumpProperties((Pump)obj);
                p.ShowDialog();
            }
            else if (obj.GetType() == typeof(Pipe))
            {
                PipeProperties p = new PipeProperties((Pipe)obj);
                p.ShowDialog();
            }
        }

        protected bool canProperties()
        {
            return true;
        }

        //Кнопка вставить фоновую картинку
        public SchemeICommand BgSetCommand { get; set; }

        protected void onBgSet(object parameters)
        {
            string filter = App.Trans.Translates.ContainsKey("msg_images") ? App.Trans.Translates["msg_images"] : "Images";
            filter += " (*.jpg, *.jpeg, *.png, *.gif, *.bmp)|*.jpg; *.jpeg; *.png; *.gif; *.bmp";
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Properties.Settings.Default.lastOpenedDir;
            if (openFileDialog.InitialDirectory == null)
                openFileDialog.InitialDirectory = "%userprofile%\\Desktop";
            openFileDialog.Filter = filter;
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BitmapImage newBg = new BitmapImage();
                newBg.BeginInit();
                newBg.UriSource = new Uri(openFileDialog.FileName);
                // OnLoad reads the whole image during EndInit, so the file is not kept open
                // afterwards.
                newBg.CacheOption = BitmapCacheOption.OnLoad;
                newBg.EndInit();
                Scheme.BgImage = newBg;

                System.IO.FileInfo f = new System.IO.FileInfo(openFileDialog.FileName);
                Properties.Settings.Default.lastOpenedDir = f.DirectoryName;
                Properties.Settings.Default.Save();

                // Setting the background is recorded as an undo step like any edit of the scheme.
                bool recalc = !(Saves.CurrentUndoScheme.Calculated);
                Saves.AddUndo();
                if (recalc)
                {
                    Saves.CurrentUndoScheme.Recalc();
                }
            }
        }

        protected bool canBgSet()
        {
            return true;
        }

        //Кнопка удалить фоновую картинку
        public SchemeICommand BgDelCommand { get; set; }

        protected void onBgDel(object parameters)
        {
            // Removal is an undo step too, so Undo can bring the image back.
            Scheme.BgImage = null;

            bool recalc = !Saves.CurrentUndoScheme.Calculated;
            Saves.AddUndo();
            if (recalc)
            {
                Saves.CurrentUndoScheme.Recalc();
            }
        }

        protected bool canBgDel()
        {
            // Deleting and toggling are enabled only while a background image exists.
            return Scheme.BgImage != null;
        }

        //Кнопка скрыть/показать фоновую картинку
        public SchemeICommand BgToggleCommand { get; set; }

        protected void onBgToggle(object parameters)
        {
            // Visibility is part of the undo history, so Undo also reverses a toggle.
            Scheme.BgVisible = !Scheme.BgVisible;

            bool recalc = !Saves.CurrentUndoScheme.Calculated;
            Saves.AddUndo();
            if (recalc)
            {
                Saves.CurrentUndoScheme.Recalc();
            }
        }

        protected bool canBgToggle()
        {
            return Scheme.BgImage != null;
        }

        //Кнопка окно изменения размеров схемы
        public SchemeICommand ResizeCommand { get; set; }

        protected void onResize(object parameters)
        {
            // Modal dialog given the live scheme; changing the size happens inside SchemeSize.
            SchemeSize s = new SchemeSize(Scheme);
            s.ShowDialog();
        }

        protected bool canResize()
        {
            return true;
        }

        //Кнопка окно перехода к координатам
        public SchemeICommand GotoCommand { get; set; }

        protected void onGoto(object parameters)
        {
            // Modal dialog given the scheme; it receives only the scheme, so any scrolling happens
            // through the scheme and this view model.
            GotoWindow g = new GotoWindow(Scheme);
            g.ShowDialog();
        }

        protected bool canGoto()
        {
            return true;
        }

        //Кнопка отменить
        public SchemeICommand UndoCommand { get; set; }

        public void onUndo(object parameters)
        {
            _saves.Undo();
        }

        public bool canUndo()
        {
            return _saves.CanUndo;
        }

        //Кнопка вернуть
        public SchemeICommand RedoCommand { get; set; }

        public void onRedo(object parameters)
        {
            _saves.Redo();
        }

        public bool canRedo()
        {
            return _saves.CanRedo;
        }

        //Кнопка окно отладки
        public SchemeICommand DebugCommand { get; set; }

        public void onDebug(object parameters)
        {
            // Opened with Show, not ShowDialog, so it stays open beside the main window. It
            // receives this view model.
            DebugWindow d = new DebugWindow(this);
            d.Show();
        }

        public bool canDebug()
        {
            return true;
        }

        //Кнопка сменить язык
        public SchemeICommand ChangeLangCommand { get; set; }

        public void onChangeLang(object parameters)
        {
            // The parameter must be the language key as a string, and the cast fails for any other
            // type.
            Trans.Lang = (string)parameters;
        }

        public bool canChangeLang()
        {
            return true;
        }

        //Кнопка показать/скрыть подписи
        public SchemeICommand LabelsToggleCommand { get; set; }

        public void onLabelsToggle(object parameters)
        {
            App app = (App)System.Windows.Application.Current;
            // Flips an app-wide rendering flag. It is not part of the scheme, so it is neither
            // saved nor undone.
            app.RenderParams.LabelsVisible = !app.RenderParams.LabelsVisible;
        }

        public bool canLabelsToggle()
        {
            return true;
        }

        //Кнопки в контекстном меню, вырезать, скопировать, вставить
        public void onCut(object parameters)
        {
            // Saves.GetCopy builds the copied objects, which go on the clipboard under the type's
            // name "CopyObjs". The copy's guid is stored as CopiedGuid and CopyCnt is set to -1
            // before DelObjs() removes the objects. The cut is then recorded and recalculated.
            CopyObjs copyObjs = Saves.GetCopy();
            System.Windows.Forms.Clipboard.SetData(typeof(CopyObjs).Name, copyObjs);
            Scheme.CopiedGuid = copyObjs.guid;
            Scheme.CopyCnt = -1;
            Scheme.DelObjs();
            Saves.AddUndo();
            Saves.CurrentUndoScheme.Recalc();
        }

        public void onCopy(object parameters)
        {
            CopyObjs copyObjs = Saves.GetCopy();
            // Uses the same clipboard format name as onCut. Copying changes nothing in the scheme,
            // so no undo step is added.
            System.Windows.Forms.Clipboard.SetData(typeof(CopyObjs).Name, copyObjs);
        }

        public void onPaste(object parameters)
        {
            // The current selection is cleared before the clipboard objects are added. The format
            // name must match the one onCut and onCopy use.
            Scheme.UnselectAll();
            CopyObjs copyObjs = (CopyObjs)System.Windows.Forms.Clipboard.GetData(typeof(CopyObjs).Name);
            Scheme.AddFromCopy(copyObjs);
            Saves.AddUndo();
            Saves.CurrentUndoScheme.Recalc();
        }

        #region Vars

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name when no argument is
        /// given, which is why the simple setters call this without one.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false)
        {
            //Если нужно обновить все свойства, то у PropertyChangedEventArgs свойство PropertyName должно 
            //иметь значение null (это указывает на то, что изменили все свойства); для этого 
            //в качестве второго параметра передается true
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
        }

        public void RaiseAllPropertiesChanged()
        {
            // Passing true sends a null property name, which tells every binding on this object to
            // refresh.
            RaisePropertyChanged("", true);
        }

        #endregion Vars
    }
}
