/*
 * Code-behind for a resource dictionary of scheme templates. A double-click on an item ends the
 * canvas's pending gesture, then opens the item's properties through the main view model's
 * command. It climbs from the clicked element to the item's ContentPresenter and acts only when
 * that presenter sits directly on a SchemeCanvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Stokes
{
    //-------------------------------------------------------------------------------
    //--------------------------- SchemeControls class ------------------------------
    //-------------------------------------------------------------------------------
    public partial class SchemeControls : ResourceDictionary
    {
        public ICommand PropertiesCommand;

        public void DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing before the main view model exists.
            if (MainWindow.context == null)
                return;

            ContentPresenter presenter = FindContentPresenter((e.Source as DependencyObject));
            if (presenter == null)
                return;

            SchemeCanvas canvas = VisualTreeHelper.GetParent(presenter) as SchemeCanvas;
            // The exact type check also rejects classes derived from SchemeCanvas.
            if (canvas == null || canvas.GetType() != typeof(SchemeCanvas))
                return;

            // Finishes the canvas's press first, so its mouse capture and drag state are reset
            // before the properties open.
            canvas.LostMouseDown(e);
            // The command is read from the view model on each double-click.
            PropertiesCommand = MainWindow.context.PropertiesCommand;
            // The item's data object is the command parameter.
            PropertiesCommand.Execute(presenter.DataContext);
        }


        // Ищем вверх ContentPresenter
        protected ContentPresenter FindContentPresenter(DependencyObject depObj)
        {
            // Climbs at most 100 parents. Only the exact ContentPresenter type stops the loop, so
            // subclasses are passed over.
            for (int i = 0; depObj.GetType() != typeof(ContentPresenter) && i < 100; i++) {
                if (depObj is Visual)
                    depObj = VisualTreeHelper.GetParent(depObj);
                else
                    depObj = LogicalTreeHelper.GetParent(depObj);
            }

            // Returns null when 100 steps pass without a match.
            if (depObj.GetType() != typeof(ContentPresenter))
                return null;
            return depObj as ContentPresenter;
        }

    }
}
