/*
 * Defines a bubbling routed event named SendEvent owned by CRouteEvent, with event args that carry
 * a RouteEventId and an info string. TriggerRoutedEvent fills those args and raises the event from
 * this element, so handlers on it and on its ancestors receive it.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace MSG
{
    class CRouteEvent:UIElement
    {
        public static readonly RoutedEvent MyRouteEvent = EventManager.RegisterRoutedEvent("SendEvent", RoutingStrategy.Bubble, typeof(MyRouteEventHandler), typeof(CRouteEvent));
        public event RoutedEventHandler SendEvent
        {
            add { AddHandler(MyRouteEvent, value); }
            remove { RemoveHandler(MyRouteEvent, value); }
        }

        private delegate void MyRouteEventHandler(object sender, MyRouteEventArgs e);

        public class MyRouteEventArgs : RoutedEventArgs
        {
            public MyRouteEventArgs(RoutedEvent routedEvent, object source)
                : base(routedEvent, source)
            {
            }

            public MSG.RouteEventId EventId { get; set; }
            public String EventInfo { get; set; }
        }

        /// <summary>
        /// source becomes the args' Source; handlers can cast e to MyRouteEventArgs to read EventId
        /// and EventInfo.
        /// </summary>
        public void TriggerRoutedEvent(RouteEventId nId, String strInfo, Object source)
        {
            MyRouteEventArgs eventArg = new MyRouteEventArgs(MyRouteEvent, source);
            eventArg.EventInfo = strInfo;
            eventArg.EventId = nId;
            RaiseEvent(eventArg);
        }
    }
}
