using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Products.Deved.Ui.Operation;

namespace BrileRix.Products.Deved.Ui.Framing
{
    /// <summary>
    ///     Overrides the <see cref="BrileRix.Awpx.Framing.AwpxFramingNavigator" /> object
    ///     within these Deved pages.
    /// </summary>
    [Serializable]
    public class FramingNavigator : AwpxFramingNavigator
    {
        public new static String AddCommand(String command)
        {
            // Uses the Deved page link as the base URL, so links built here always point at the
            // console page.
            return AddCommand(DevedConstants_Constants.PAGE_LINK, command);
        }

        public new static String AddCommand(String baseUrl, String command)
        {
            /* true tells it to reset any navigation *desired* flags while adding command */
            return AwpxFramingNavigator.AddCommand(baseUrl, command, /* reset-navigation-desired */ true);
        }

        public FramingNavigator(AwpxPageHandler pageHandler)
            : base(pageHandler)
        {
        }
    }
}
