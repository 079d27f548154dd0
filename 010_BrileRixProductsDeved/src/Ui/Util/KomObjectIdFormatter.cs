/*
 * Turns a stored Kom object id into display form by replacing every internal separator character
 * with '/'. Parse returns null for any input, so displayed ids are never read back.
 */
using System;

using BrileRix.Products.Deved.Model;

using BrileRix.Awpx.Format;
using BrileRix.Awpx.Page;

namespace BrileRix.Products.Deved.Ui.Util
{

public class KomObjectIdFormatter : AwpxBaseFormatter
{
public override string Format(AwpxRequestContext context, object value) {
    return ((string)value).Replace(ID_SEPARATOR, DISPLAY_ID_SEPARATOR);
    }

public override object Parse(AwpxRequestContext context, string formattedValue) {
    return null;
    }

public const char DISPLAY_ID_SEPARATOR = '/';
/// <summary>
/// Only the first character of the shared separator string is used, because Replace here swaps one
/// character for another.
/// </summary>
public static readonly char ID_SEPARATOR = KomUtils.ID_SEPARATOR[0];
}
}
