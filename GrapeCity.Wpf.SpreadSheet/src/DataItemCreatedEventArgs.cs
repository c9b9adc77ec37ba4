/*
 * Routed event data for BelnoRex.DataItemCreatedEvent, carrying the created data item through a
 * settable DataItem.
 */
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet
{
   public sealed class DataItemCreatedEventArgs:RoutedEventArgs
   {
       internal DataItemCreatedEventArgs(BelnoRex spread,object dataItem)
           :base(BelnoRex.DataItemCreatedEvent, spread)
       {
            this.DataItem = dataItem;
       }
       public object DataItem{get;set;}
   }
}
