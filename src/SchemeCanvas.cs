/*
 * Canvas that turns raw mouse input on the scheme into commands of the main window's view model. A
 * press picks an action from the button, the modifier keys and whether an item was hit. Moves then
 * send drag offsets or selection-rectangle corners to the move, select or scroll commands. The
 * release tells short clicks from drags and runs the matching add, select, save or pipe command,
 * then clears all state; the wheel zooms around the pointer. The constructor reads the static
 * MainWindow.context, so that must exist before the canvas is created.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;


namespace Stokes
{
    //-------------------------------------------------------------------------------
    public class SchemeCanvas : Canvas
    {
        /// <summary>
        /// State of the current press. The Select variants draw a selection rectangle on empty
        /// space, Move drags a hit item, Scroll pans, Add is a middle press on an item that
        /// requests pipes if released in place, and Menu is a right press on an item.
        /// </summary>
        public enum Action { None, Select, SelectShift, SelectCtrl, Scroll, Move, Add, Menu }
        /// <summary>
        /// View model shared with MainWindow. Its ClickedObj holds the item under the current press
        /// or context menu.
        /// </summary>
        public MainWindowVM context;
        
        /// <summary>
        /// Commands are held in dependency properties. The constructor copies them from the view
        /// model, and any value set on these properties later replaces that copy.
        /// </summary>
        public static readonly DependencyProperty AddNodeCommandProperty =
            DependencyProperty.Register("AddNode", typeof(ICommand), typeof(SchemeCanvas));
        public static readonly DependencyProperty AddPipesCommandProperty =
            DependencyProperty.Register("AddPipes", typeof(ICommand), typeof(SchemeCanvas));

        public static readonly DependencyProperty SelectCommandProperty =
            DependencyProperty.Register("Select", typeof(ICommand), typeof(SchemeCanvas));
        public static readonly DependencyProperty SelectShiftCommandProperty =
            DependencyProperty.Register("SelectShift", typeof(ICommand), typeof(SchemeCanvas));
        public static readonly DependencyProperty SelectCtrlCommandProperty =
            DependencyProperty.Register("SelectCtrl", typeof(ICommand), typeof(SchemeCanvas));
        public static readonly DependencyProperty SaveSelectCommandProperty =
            DependencyProperty.Register("SaveSelect", typeof(ICommand), typeof(SchemeCanvas));

        public static readonly DependencyProperty MoveCommandProperty =
            DependencyProperty.Register("Move", typeof(ICommand), typeof(SchemeCanvas));
        public static readonly DependencyProperty SaveMoveCommandProperty =
            DependencyProperty.Register("SaveMove", typeof(ICommand), typeof(SchemeCanvas));

        public static readonly DependencyProperty ScrollCommandProperty =
            DependencyProperty.Register("Scroll", typeof(ICommand), typeof(SchemeCanvas));

        public ICommand AddNodeCommand
        { get { return (ICommand)GetValue(AddNodeCommandProperty); }
          set { SetValue(AddNodeCommandProperty, value); }
        }

        public ICommand AddPipesCommand
        {
            get { return (ICommand)GetValue(AddPipesCommandProperty); }
            set { SetValue(AddPipesCommandProperty, value); }
        }

        public ICommand SelectCommand
        {
            get { return (ICommand)GetValue(SelectCommandProperty); }
            set { SetValue(SelectCommandProperty, value); }
        }

        public ICommand SelectShiftCommand
        {
            get { return (ICommand)GetValue(SelectShiftCommandProperty); }
            set { SetValue(SelectShiftCommandProperty, value); }
        }

        public ICommand SelectCtrlCommand
        {
            get { return (ICommand)GetValue(SelectCtrlCommandProperty); }
            set { SetValue(SelectCtrlCommandProperty, value); }
        }

        public ICommand SaveSelectCommand
        {
            get { return (ICommand)GetValue(SaveSelectCommandProperty); }
            set { SetValue(SaveSelectCommandProperty, value); }
        }

        public ICommand MoveCommand
        {
            get { return (ICommand)GetValue(MoveCommandProperty); }
            set { SetValue(MoveCommandProperty, value); }
        }

        public ICommand SaveMoveCommand
        {
            get { return (ICommand)GetValue(SaveMoveCommandProperty); }
            set { SetValue(SaveMoveCommandProperty, value); }
        }

        public ICommand ScrollCommand
        {
            get { return (ICommand)GetValue(ScrollCommandProperty); }
            set { SetValue(ScrollCommandProperty, value); }
        }

        public SchemeCanvas()
        {
            // MainWindow.context must already be set, or the command assignments below fail on
            // null.
            context = MainWindow.context;
            // Registers this instance as MainWindow.Canv; creating another canvas replaces the
            // reference.
            MainWindow.Canv = this;

            AddNodeCommand = context.AddNodeCommand;
            AddPipesCommand = context.AddPipesCommand;

            SelectCommand = context.SelectCommand;
            SelectShiftCommand = context.SelectShiftCommand;
            SelectCtrlCommand = context.SelectCtrlCommand;
            SaveSelectCommand = context.SaveSelectCommand;

            MoveCommand = context.MoveCommand;
            SaveMoveCommand = context.SaveMoveCommand;

            ScrollCommand = context.ScrollCommand;
        }


        /// <summary>
        /// Press position in canvas coordinates. It is reset to zero after each release.
        /// </summary>
        protected double downX = 0;
        protected double downY = 0;
        /// <summary>
        /// Total offset from the press point during the current drag.
        /// </summary>
        protected double moveX = 0;
        protected double moveY = 0;

        protected Rectangle selectRect = null;

        /// <summary>
        /// None between presses; moves and releases are ignored while it is None.
        /// </summary>
        protected Action action = Action.None;




        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Walks up from the event source to the canvas's direct child, the presenter wrapping
            // an item. It is null when the press lands on empty canvas.
            ContentPresenter presenter = (ContentPresenter)FindCanvasChild(e.Source as DependencyObject);
            
            if (e.ChangedButton == MouseButton.Left) {
                // Shift takes precedence over Ctrl when both are held.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                    action = Action.SelectShift;
                } else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    action = Action.SelectCtrl;
                } else {
                    action = Action.Select;
                }
            }
            // A middle press on empty space pans. A right press on empty space leaves the action
            // at None, so the following moves and release do nothing.
            if (e.ChangedButton == MouseButton.Middle) {
                action = Action.Scroll;
            }

            if (presenter != null) {
                context.ClickedObj = (Obj)presenter.DataContext;
                // A plain left press skips the select command when the item is already selected,
                // so a drag can start from a selected item without selecting again.
                if (action == Action.Select && !context.ClickedObj.Selected) {
                    SelectCommand.Execute(context.ClickedObj);
                }

                // Shift and Ctrl both go through SelectShiftCommand here. The Ctrl command is used
                // only for the selection rectangle and for a click released in place.
                if (action == Action.SelectShift || action == Action.SelectCtrl) {
                    SelectShiftCommand.Execute(context.ClickedObj);
                }
                // The button then replaces the select action. Left becomes a drag, middle becomes
                // Add, and right becomes Menu, which no move or release branch handles, so Menu
                // only gets cleared.
                if (e.ChangedButton == MouseButton.Left) {
                    action = Action.Move;
                }
                if (e.ChangedButton == MouseButton.Middle) {
                    action = Action.Add;
                }
                if (e.ChangedButton == MouseButton.Right) {
                    action = Action.Menu;
                }
            }

            // Origin for drag offsets and for the click-versus-drag test.
            downX = e.GetPosition(this).X;
            downY = e.GetPosition(this).Y;

            // Captures the mouse so that moves and the release still arrive when the pointer
            // leaves the canvas.
            Mouse.Capture(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (action == Action.None)
                return;

            // Offsets are measured from the press point, not from the previous move, so commands
            // get the total displacement. For example, a press at (100,50) with the pointer at
            // (130,40) gives (30,-10).
            moveX = e.GetPosition(this).X - downX;
            moveY = e.GetPosition(this).Y - downY;
            
            if (action == Action.Move) {
                // Rounded to whole pixels for the move command.
                System.Drawing.Point dxdy = new System.Drawing.Point((int)Math.Round(moveX), (int)Math.Round(moveY));
                MoveCommand.Execute(dxdy);
            } 

            if (action == Action.Select || action == Action.SelectShift || action == Action.SelectCtrl) {
                // The rectangle is sent as two corners, the press point and the current point. The
                // second corner may be left of or above the first when dragging up or left.
                List<System.Drawing.Point> select = new List<System.Drawing.Point>();
                select.Add(new System.Drawing.Point((int)Math.Round(downX), (int)Math.Round(downY)));
                select.Add(new System.Drawing.Point((int)Math.Round(downX + moveX), (int)Math.Round(downY + moveY)));

                if (action == Action.SelectShift)
                    SelectShiftCommand.Execute(select);
                else if (action == Action.SelectCtrl)
                    SelectCtrlCommand.Execute(select);
                else
                    SelectCommand.Execute(select);
            }

            if (action == Action.Scroll || action == Action.Add)
            {
                this.Cursor = Cursors.Hand;
                // Both Scroll and Add pan by the negated total offset.
                Point dxdy = new Point(-moveX, -moveY);
                // Once a middle drag on an item leaves the 3-pixel zone, it becomes a plain scroll
                // and no longer adds pipes on release.
                if (IsUpNearDown() == false && action == Action.Add)
                    action = Action.Scroll;

                ScrollCommand.Execute(dxdy);
            }

        }

        /// <summary>
        /// Lets other code end the current gesture as if the button had been released; the
        /// double-click handler uses it before opening properties.
        /// </summary>
        public void LostMouseDown(MouseButtonEventArgs e)
        {
            OnPreviewMouseUp(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // Capture is released before the None check, so the mouse is never left captured.
            Mouse.Capture(null);
            if (action == Action.None)
                return;

            // A click in place on empty canvas tries to add a node at the release point. If adding
            // is not possible, it runs the select command with null.
            if (action == Action.Select && IsUpNearDown()) {
                Point upPoint = e.GetPosition(this);
                System.Drawing.Point p = new System.Drawing.Point((int)Math.Round(upPoint.X), (int)Math.Round(upPoint.Y));
                if (AddNodeCommand.CanExecute(p)) {
                    AddNodeCommand.Execute(p);
                }
                else {
                    SelectCommand.Execute(null);
                }
            } else if (action == Action.Select || action == Action.SelectShift || action == Action.SelectCtrl) {
                // A real drag in any select mode commits the rectangle selection.
                SaveSelectCommand.Execute(null);
            } else if (action == Action.Move && IsUpNearDown()) {
                // A press on an item released in place selects it using the modifier held at
                // release time, then commits.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    SelectShiftCommand.Execute(context.ClickedObj);
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    SelectCtrlCommand.Execute(context.ClickedObj);
                else
                    SelectCommand.Execute(context.ClickedObj);

                SaveSelectCommand.Execute(null);
            } else if (action == Action.Move)
            {
                // A real drag of an item commits the move.
                SaveMoveCommand.Execute(null);
            } else if (action == Action.Add && IsUpNearDown()) {
                // A middle click in place on an item requests pipes from it.
                AddPipesCommand.Execute(context.ClickedObj);
            }

            // Every action ends here, so the next press starts from clean state.
            context.ClickedObj = null;
            action = Action.None;
            downX = 0; downY = 0;
            moveX = 0; moveY = 0;
            this.Cursor = Cursors.Arrow;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Zooms around the pointer position. A zero delta does nothing.
            Zoom zoom = MainWindow.context.Zoom;
            double x = e.GetPosition(this).X;
            double y = e.GetPosition(this).Y;

            if (e.Delta > 0) {
                zoom.Increase(x, y);
            }
            if (e.Delta < 0) {
                zoom.Decrease(x, y);
            }
            // Marked handled so that the wheel event travels no further.
            e.Handled = true;
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            // Records the item under the pointer while the menu is open; on empty canvas
            // ClickedObj is left unchanged.
            ContentPresenter presenter = (ContentPresenter)FindCanvasChild(e.Source as DependencyObject);
            if (presenter != null) {
                context.ClickedObj = (Obj)presenter.DataContext;
            }
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);
            // Cleared on close so that the menu's item does not carry over to the next
            // interaction.
            context.ClickedObj = null;
        }

        /// <summary>
        /// Click test: true while the offset stays within 3 pixels on each axis. For example,
        /// (3,-2) counts as a click and (4,0) does not.
        /// </summary>
        protected bool IsUpNearDown()
        {
            if (Math.Abs(moveX) > 3)
                return false;
            if (Math.Abs(moveY) > 3)
                return false;
            return true;
        }

        /// <summary>
        /// Climbs visual parents, or logical parents for non-visual elements such as text content,
        /// until it reaches a direct child of this canvas.
        /// </summary>
        protected UIElement FindCanvasChild(DependencyObject depObj)
        {
            while (depObj != null) {
                UIElement elem = depObj as UIElement;
                if (elem != null && this.Children.Contains(elem)) break;
                if (depObj is Visual || depObj is Visual3D)
                    depObj = VisualTreeHelper.GetParent(depObj);
                else
                    depObj = LogicalTreeHelper.GetParent(depObj);
            }

            // Null when the root was passed without meeting a child of the canvas.
            return depObj as UIElement;
        }
    }


}
