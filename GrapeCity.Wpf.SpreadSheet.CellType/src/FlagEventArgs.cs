/*
 * Event data that carries one boolean, fixed when it is constructed.
 */
using System;

internal class FlagEventArgs : EventArgs
{
    private readonly bool _flag;

    public FlagEventArgs(bool flag)
    {
        _flag = flag;
    }

    public bool Flag
    {
        get { return _flag; }
    }
}
