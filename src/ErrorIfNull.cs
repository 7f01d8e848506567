/*
 * Marker attribute that can be placed only on fields and carries no data.
 */
using System;

[AttributeUsage (AttributeTargets.Field)]
public class ErrorIfNull : Attribute {}
