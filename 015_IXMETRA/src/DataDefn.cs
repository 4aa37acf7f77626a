using System;

namespace IXMETRA
{
    #region Enums
    /// <summary>
    /// Declared in the IXMETRA namespace, so it hides System.DayOfWeek wherever both namespaces are
    /// imported. Sunday is 0, matching the system enum's numbering.
    /// </summary>
    public enum DayOfWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }

    /// <summary>
    /// Numbered from 1, so a cast of DateTime.Month gives the matching member.
    /// </summary>
    public enum Month
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    public enum TextTabMode
    {
        Left,
        Centre,
        Right,
        Point
    }
    #endregion

    public delegate void ActionDelegate();
    public delegate void ActionDelegate1<T>(T t);
    public delegate void ActionDelegate2<T, U>(T t, U u);

    public delegate T Creator<T>();

    public delegate void ValueEventHandler<T>(object sender, ValueArgs<T> args);
    public delegate void ValueHandler<T>(T value);
}
