/*
 * Chooses the data template for an item shown on the scheme by its runtime type. It looks up a
 * resource keyed by that type ("SourceControl", "PipeControl" and so on), starting from the
 * container element so that resources in the container's scope are found.
 */
using System.Windows;
using System.Windows.Controls;

namespace Stokes
{
    class ControlTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource searches this element, then its ancestors, then application resources,
            // and throws when the key is missing. A null container would fail here.
            FrameworkElement element = container as FrameworkElement;

            // The checks run in order, so if one listed type derives from another, the type
            // checked earlier decides the template.
            if (item is Source)
            {
                return element.FindResource("SourceControl") as DataTemplate;
            }
            else if (item is Consumer)
            {
                return element.FindResource("ConsumerControl") as DataTemplate;
            }
            else if (item is Splitter)
            {
                return element.FindResource("SplitterControl") as DataTemplate;
            }
            else if (item is Reductor)
            {
                return element.FindResource("ReductorControl") as DataTemplate;
            }
            else if (item is Pump)
            {
                return element.FindResource("PumpControl") as DataTemplate;
            }
            else if (item is Pipe)
            {
                return element.FindResource("PipeControl") as DataTemplate;
            }

            // Items of any other type get null, and the control then uses its default
            // presentation.
            return null;
        }
    }
}
