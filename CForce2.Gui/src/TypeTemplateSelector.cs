/*
 * Picks a WPF DataTemplate by ControllerMessage.Type: Error and Warning get their own templates,
 * and any other type gets InformationTemplate. Items that are not a ControllerMessage go to the
 * base selector.
 */
using CForce2.Engine;
using System.Windows;
using System.Windows.Controls;

namespace CForce2.Gui {
    public class TypeTemplateSelector : DataTemplateSelector {
        public DataTemplate ErrorTemplate { get; set; }
        public DataTemplate WarningTemplate { get; set; }
        public DataTemplate InformationTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container) {
            ControllerMessage message = item as ControllerMessage;
            if (message == null)
                return base.SelectTemplate(item, container);

            if (message.Type == ControllerMessageTypes.Error)
                return ErrorTemplate;
            else if (message.Type == ControllerMessageTypes.Warning)
                return WarningTemplate;
            return InformationTemplate;
        }
    }
}
