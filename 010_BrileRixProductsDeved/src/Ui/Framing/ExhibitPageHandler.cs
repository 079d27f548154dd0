using System;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Operation;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Products.Deved.Ui.Model;

namespace BrileRix.Products.Deved.Ui.Framing
{
    /// <summary>This <a href="{@docRoot}/BrileRix/Awpx/Page/AwpxPageHandler.html">AwpxPageHandler</a>
    ///    Class is responsible for handling the logic necessary to manage the selection and
    ///    addition of child Exhibit (a.k.a. Main) <a href="{@docRoot}/BrileRix/Awpx/Page/AwpxPageHandler.html">AwpxPageHandler</a>
    ///    objects; i.e. Ws, KuiOperation, etc. objects contained within the <see cref="Framing.MainPageHandler" />
    ///    object.
    /// </summary>
    [Serializable]
    public class ExhibitPageHandler : DevedPageHandler, AwpxFramingPageHandler
    {
        private String SelectedExhibitFrame;

        /// <summary>Called by <see cref="Framing.MainPageHandler" /> to handle <c>pCommand</c> processing</summary>
        public virtual AwpxFramingNavigator OnCommand()
        {
            this.FramingNavigator = new FramingNavigator(this);
            String command = this.FramingNavigator.GetCommand();
            // With no command in the request, the web service view is the default, and the command
            // is written back so the navigator reports it.
            if (command == null)
            {
                command = "ws";
                this.FramingNavigator.SetCommand(command);
            }

            if ("ws".Equals(command))
            {
                SelectedExhibitFrame = AddChildOfType(typeof(WsMainPageHandler));
            }
            else if ("operation".Equals(command))
            {
                SelectedExhibitFrame = AddChildOfType(typeof(OperationMainPageHandler));
            }
            else if ("resources".Equals(command))
            {
                SelectedExhibitFrame = AddChildOfType(typeof(BrileRixResourcesPageHandler));
            }
            else
            {
                // An unknown command is a hard error, because without a child the exhibit frame
                // has nothing to render.
                throw new TotalDisplayDevedException(this, GetTextOrKey("error.label.internalError"), "Command not specified: no child PageHandler could be added");
            }
            return FramingNavigator;
        }

        public virtual String GetSelectedExhibitFrame()
        {
            return SelectedExhibitFrame;
        }
    }
}
