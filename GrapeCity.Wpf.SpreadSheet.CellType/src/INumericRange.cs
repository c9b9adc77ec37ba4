/*
 * Declares an integer value with minimum and maximum bounds, a change callback, item access and
 * formatting of numbers as text.
 */
using System;

interface INumericRange
{
    int MaxValue { get; }
    int MinValue { get; }
    int Value { get; }
    Action<int> ValueChangedCallback { get; set; }

    void SetValue(int value);
    void SetRange(int add1, int add2);
    void RemoveAt(int value);
    int GetItem(int above);
    string FormatValue(int number);

}
