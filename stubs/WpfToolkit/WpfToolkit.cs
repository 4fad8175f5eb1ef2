/*
 * Stand-in for the old WPF Toolkit (assembly WPFToolkit, XAML namespace
 * http://schemas.microsoft.com/wpf/2008/toolkit, CLR namespace Microsoft.Windows.Controls), which
 * NuGet does not serve. It holds only what the GUI uses: DatePicker, which is WPF's own DatePicker
 * (.NET 4 took the control over from the toolkit), and CalendarDateRange, which converts to WPF's
 * own sealed CalendarDateRange so it can go into DatePicker.BlackoutDates.
 */
using System;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }

    public class CalendarDateRange
    {
        public CalendarDateRange(DateTime pStart, DateTime pEnd)
        {
            Start = pStart;
            End = pEnd;
        }

        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        public static implicit operator System.Windows.Controls.CalendarDateRange(CalendarDateRange pRange)
        {
            return new System.Windows.Controls.CalendarDateRange(pRange.Start, pRange.End);
        }
    }
}
