/*
 * Picks a data template for a send state by looking up a resource whose key is the enum value's
 * name, searching from the container outward; any other item, or a missing resource, gives null.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace FeedbackCommon.Selector
{
    class SendingStateTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
          
            DataTemplate dataTemplate = null;
            if(item is Enum.FeedBackSendState state)
            {
                string key = state.ToString();
                dataTemplate = (container as FrameworkElement)?.TryFindResource(key) as DataTemplate;
            }

            return dataTemplate;
        }
    }
}
