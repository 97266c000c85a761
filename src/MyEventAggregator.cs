/*
 * Static helpers wrap text in a MessageEvent with a type code and publish it through the shared
 * EventAggregator. Each helper returns without doing anything until MessageAggregator has been
 * assigned. A value converter turns the same type codes into colours for display.
 */
using Reactive.EventAggregator;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melratra
{
    public class MyEventAggregator
    {
        public static EventAggregator MessageAggregator { get; set; }

        public static void InfoMessage(string message)
        {
            if (MessageAggregator == null) return;
            MessageAggregator.Publish(new MessageEvent(message, "I"));
        }

        public static void LongMessage(string message)
        {
            if (MessageAggregator == null) return;
            MessageAggregator.Publish(new MessageEvent(message, "L"));
        }

        /// <summary>
        /// Uses only one of the two strings. When test is true it publishes MessageGreen as "T";
        /// otherwise it publishes MessageRed, prefixed with a warning sign, as "F".
        /// </summary>
        public static void TwoMessages(bool test, string MessageGreen, string MessageRed)
        {
            if (MessageAggregator == null) return;
            if (test)
            {
                MessageAggregator.Publish(new MessageEvent(MessageGreen, "T"));
            } else
            {
                MessageAggregator.Publish(new MessageEvent("⚠ " + MessageRed, "F"));
            }
        }

        /// <summary>
        /// Publishes any text with a type code chosen by the caller.
        /// </summary>
        public static void Report(string msg, string typ)
        {
            if (MessageAggregator == null) return;
            MessageAggregator.Publish(new MessageEvent(msg,typ));
        }

    }

    /// <summary>
    /// Works one way only: "T" and "F" look up brushes in the application resources. Null and any
    /// other code return Colors.Gray, which is a Color and not a brush. ConvertBack throws.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class MessageColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string val = (string)value;
            if (val == null) return Colors.Gray;
            else
            if (val == "T")
                return Application.Current.TryFindResource("ButtonDialogGreenBrush");
            else if (val == "F")
                return Application.Current.TryFindResource("ButtonDialogRedBrush");
            return Colors.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


}
