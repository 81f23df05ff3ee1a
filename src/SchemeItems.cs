/*
 * ItemsControl that never treats an item as its own container, so every item, even a UI element,
 * is wrapped in a generated container.
 */
using System.Windows;
using System.Windows.Controls;

namespace Stokes
{
    class SchemeItems : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }
}
