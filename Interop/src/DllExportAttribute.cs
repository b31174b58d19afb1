/*
 * Method-only attribute that carries an optional EntryPoint name and adds no behaviour of its own.
 */
using System;

#pragma warning disable 1591

[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
public sealed class DllExportAttribute : System.Attribute
{
    public DllExportAttribute() { }
    public string EntryPoint { get; set; }
}

#pragma warning restore 1591
